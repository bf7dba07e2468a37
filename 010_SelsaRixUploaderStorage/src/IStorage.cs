/*
 * Storage backend contract: Upload and Share take an IStorageFile and return a string, and
 * SetReferences passes files to a callback with a flag.
 */
using System;
using System.Collections.Generic;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage;

public interface IStorage : IDisposable
{
    EStorageType Type { get; }
    string Upload(IStorageFile storageFile, string remotePath);
    string Share(IStorageFile storageFile);
    void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider);
}
