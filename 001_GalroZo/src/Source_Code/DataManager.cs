using System;
using System.IO;
#pragma warning disable CS0612 // Type or member is obsolete
using IServerDocument = DXP.IServerDocument;
using IDXPWorkSpaceHelper = DXP.IDXPWorkSpaceHelper;
using IClientHelper = DXP.IClientHelper;
using IDMObjectHelper = EDP.IDMObjectHelper;
using IDMObject = EDP.IDMObject;
using IParameter = EDP.IParameter;
using IProject = EDP.IProject;
using IProjectHelper = EDP.IProjectHelper;
using IDocument = EDP.IDocument;
using IDocumentHelper = EDP.IDocumentHelper;
using IProjectVariant = EDP.IProjectVariant;

#pragma warning restore CS0612 // Type or member is obsolete

namespace GalroZo.Source_Code
{
	internal static class DataManager
	{
		public static bool CurrentProjectHasVariant()
		{
			IProject project = GetCurrentProject();
			return ProjectHasVariant(project);
		}

		public static bool ProjectHasVariant(IProject project)
		{
			var variant = IProjectHelper.DM_CurrentProjectVariant(project);
			if (variant == null) return false;
			// A variant only counts when its description is non-empty, so a current variant with a
			// blank description reports false.
			return !string.IsNullOrEmpty(variant.DM_Description());
		}

		public static string GetProjectVariantName(IProject project)
		{
			if (project == null) return null;
			var variant = IProjectHelper.DM_CurrentProjectVariant(project);
			if (variant == null) return null;
			return variant.DM_Description();
		}

		public static string GetCurrentProjectVariantName()
		{
			IProject project = GetCurrentProject();
			return GetProjectVariantName(project);
		}

		public static bool GetIsModified(IDocument document)
		{
			// A missing document or server document reads as "not modified" rather than throwing.
			if (document == null) return false;
			var serverDocument = IDocumentHelper.DM_ServerDocument(document);
			if (serverDocument == null) return false;

			return serverDocument.GetModified();
		}

		public static void SetIsModified(IDocument document)
		{
			if (document == null) return;
			var serverDocument = IDocumentHelper.DM_ServerDocument(document);
			// Nothing is marked when the server document is null.
			serverDocument?.SetModified(true);
		}

		public static void SetProjectModified(IProject project)
		{
			if (project == null) return;
			var serverProject = IProjectHelper.DM_ServerDocument(project);
			serverProject?.SetModified(true);
		}

		public static void TryLoadServerDocument(IDocument document)
		{
			// Any exception thrown while loading is swallowed, so callers cannot tell a failed
			// load from a successful one.
			try
			{
				document?.DM_LoadDocument();
			}
			catch (Exception)
			{
			}
		}

		internal static void Save(IDocument document)
		{
			if (document == null) return;
			var serverDocument = IDocumentHelper.DM_ServerDocument(document);
			if (serverDocument == null) return;
			// The save passes the document's own kind, so the file is saved in the format it
			// already has.
			string kind = serverDocument.GetKind();
			serverDocument.DoFileSave(kind);
		}

		/// <summary>
		/// Wrapper method to get the project that is currently in focus.
		/// </summary>
		/// <returns>The IProject currently in focus, or null if there is none.</returns>
		public static IProject GetCurrentProject()
		{
			// Get the current project
			var project = IDXPWorkSpaceHelper.DM_FocusedProject(DXP.GlobalVars.DXPWorkSpace);
			// Make sure it's the right type
			return project as IProject;
		}

		/// <summary>
		/// Wrapper method to get the document with a certain name/path.
		/// </summary>
		/// <param name="path">The path of the document to get</param>
		/// <returns>The IDocument interface matching the documents path/name</returns>
		public static IDocument GetDocumentByPath(string path)
		{
			// A null or empty path returns null before the workspace is queried.
			if (string.IsNullOrEmpty(path)) return null;

			var document = IDXPWorkSpaceHelper.DM_GetDocumentFromPath(DXP.GlobalVars.DXPWorkSpace, path);
			return document as IDocument;
		}

		/// <summary>
		/// Wrapper method to get the current document in focus.
		/// </summary>
		/// <returns>The IDocument representing the current active document</returns>
		public static IDocument GetCurrentDocument()
		{
			var document = IDXPWorkSpaceHelper.DM_FocusedDocument(DXP.GlobalVars.DXPWorkSpace);
			return document as IDocument;
		}

		/// <summary>
		/// Wrapper method to get the current document type.
		/// </summary>
		/// <returns>A string containing the type of the document, or
		/// null if no current document.</returns>
		public static string GetCurrentDocumentType()
		{
			var document = GetCurrentDocument();
			// The result is null either when no document has focus or when the kind itself is
			// null.
			return document?.DM_DocumentKind() ?? null;
		}

		/// <summary>
		/// Wrapper method to get the main window handle of the current DXP
		/// Client.
		/// </summary>
		/// <returns>Main window handle of the DXP client</returns>
		public static uint GetMainWindowHandle()
		{
			// The handle is narrowed to 32 bits, which relies on the value fitting in a uint.
			return IClientHelper.GetRealMainWindowHandle(DXP.GlobalVars.Client).ToUInt32();
		}

		/// <summary>
		/// Gets the current document name.
		/// </summary>
		/// <returns>The current document's name</returns>
		public static string GetCurrentDocumentName()
		{
			var document = GetCurrentDocument();
			// Only the file name is returned, without its directory.
			return document != null ? Path.GetFileName(document.DM_FileName()) : null;
		}


		public static string GetBoardPartNumber()
		{
			var project = GetCurrentProject();

			// There is no null check on the project here, unlike the variant helpers. The
			// parameter count is re-read on every pass of the loop.
			for (var i = 0; i < ((IDMObject)project).DM_ParameterCount(); i++)
			{
				var parameter = IDMObjectHelper.DM_Parameters((IDMObject)project, i);

				// Parameter names are matched ignoring case with the invariant culture, so "board
				// part number" also matches. The first matching parameter wins and any later
				// duplicates are ignored.
				if (string.Equals(parameter.DM_Name(), "Board Part Number", StringComparison.InvariantCultureIgnoreCase))
				{
					return parameter.DM_Value();
				}
			}

			return null;
		}

		public static bool BoardPartNumberExists()
		{
			// A parameter that is present but has an empty value counts as absent, the same as
			// having no parameter at all.
			return !string.IsNullOrEmpty(GetBoardPartNumber());
		}
	}
}
