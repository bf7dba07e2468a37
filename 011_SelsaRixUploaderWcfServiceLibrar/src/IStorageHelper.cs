using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRix.GarmeTia;
using SelsaRix.UploaderStorage;
using SelsaRix.UploaderStorage.ForgeOss;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderStorage.Onshape;
using SelsaRix.UploaderStorage.SelsaRix;
using SelsaRix.UploaderStorage.SelsaRixStorage;
using SelsaRix.UploaderWcfServiceLibrary.Db;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  /// <summary>
  /// Picks and builds the storage backend for an upload from the requested storage type and the
  /// request's configuration.
  /// </summary>
  public static class IStorageHelper
  {
    public static IStorage CreateStorage(EStorageType storageType, Db.UploadConfiguration configuration, string documentId)
    {
      // SelsaRix and ForgeSelsaRix only need the service login, so they return before the storage token is
      // read; a missing token is fine for them.
      if (EStorageType.SelsaRix == storageType)
      {
        return new SelsaRixThumbnail(configuration.SelsaRixLogin, configuration.SelsaRixPassword, configuration.SelsaRixUrl);
      }

      if (EStorageType.ForgeSelsaRix == storageType)
      {
        return new ForgeOssStorage(configuration.SelsaRixLogin, configuration.SelsaRixPassword, configuration.SelsaRixUrl, documentId);
      }

      // The token is Base64-encoded JSON of a CloudConfiguration; a null token leaves config null
      // and throws below.
      string storageToken = configuration?.StorageToken;
      CloudConfiguration config = null == storageToken ? null :
          Utils.DeserializeJSON<CloudConfiguration>(Utils.Base64Decode(storageToken));
      if (null == config)
      {
        // Every type past this point requires a decoded cloud configuration, even SelsaRixBucket,
        // which does not use it.
        throw new ArgumentNullException("Cloud configuration can not be null");
      }

      IStorage storage = null;
      switch (storageType)
      {
        case EStorageType.Dropbox:
          storage = new DropboxStorage(config);
          break;
        case EStorageType.Onshape:
        case EStorageType.OnshapeDemoC:
          storage = new OnshapeStorage(config);
          break;
        case EStorageType.SelsaRixStorage:
          storage = new SelsaRixStorage(configuration.SelsaRixLogin, configuration.SelsaRixPassword, configuration.SelsaRixUrl);
          break;
        // Any other type is found by reflection: the first concrete IStorage in a loaded assembly
        // with a constructor taking this config type whose Type matches. Each candidate is
        // instantiated before its Type is checked.
        default:
          Type[] ctorParams = { config.GetType() };
          var iStorageType = typeof(IStorage);
          storage = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(s => { try { return s.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Where(type => !type.IsAbstract)
            .Where(type => iStorageType.IsAssignableFrom(type))
            .Where(type => null != type.GetConstructor(ctorParams))
            .Select(t => (IStorage)Activator.CreateInstance(t, config))
            .Where(s => s.Type == storageType).FirstOrDefault();
          break;
      }

      // Returns null instead of throwing when nothing matches, so callers must check the result.
      if (null == storage)
      {
        InternalLogger.Log.Warn("Unsupported storage type detected. storage:'{0}'", storageType);
      }
      return storage;
    }
    /// <summary>
    /// Only ForgeSelsaRix storage (ForgeOssStorage) needs item versions, and only for files that have no StorageId yet;
    /// other storages are left unchanged.
    /// </summary>
    public static void SetFiles(this IStorage storage, IEnumerable<Db.UploadFile> fileList)
    {
      if (storage is ForgeOssStorage forgeOssStorage)
      {
        forgeOssStorage.GetItemVersions(fileList.Where(dbFile => string.IsNullOrEmpty(dbFile.StorageId))
          .Select(dbFile => dbFile.SourceId).ToList());
      }
    }
  }
}
