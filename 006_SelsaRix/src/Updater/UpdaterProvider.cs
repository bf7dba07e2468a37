/*
 * Picks the updater for a CAD entity: an explicit type wins, and Unknown falls back to the
 * entity's own type. Parts get a PartUIUpdater; every other type gets a UIUpdater.
 */
using System;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;

namespace SelsaRix.Updater
{
    public class UpdaterProvider
    {
        #region Static Methods - Create New Instance
        public static Updater GetUpdater(
            long hWnd,
            ICADEntity entity,
            SerializerContext context,
            ConfigurationModel config,
            CADEntityType entityType = CADEntityType.Unknown)
        {
            #region Select Item Source

            CADEntityType resultEntityType = (entityType == CADEntityType.Unknown) ? entity.Type : entityType;
            switch (resultEntityType)
            {
                default:
                    return new UIUpdater(hWnd, context.SourceProductName, config);
                case CADEntityType.Part:
                    // The part number comes from the context's name for the entity, and only the
                    // file name part of its path is passed.
                    return new PartUIUpdater(hWnd, context.SourceProductName, config, context.GetName(entity), System.IO.Path.GetFileName(entity.FilePath));
            }

            #endregion
        }

        #endregion
    }
}
