using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.InternalLogger;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.Serializer
{
    /// <summary>
    /// An entity left out of an export, or whose derived file could not be made, and why.
    /// </summary>
    public class SkippedEntity
    {
        public enum ItemStatus
        {
            [Display(DisplayName = "Skipped")]
            Skipped,
            [Display(DisplayName = "File generation failed")]
            DerivativeFileGenerationFailed
        }

        public enum SkipReason
        {
            [Display(DisplayName = "Excluded from BOM")]
            ExcludedFromBOM,
            [Display(DisplayName = "Recursive reference")]
            RecursiveReference
        }

        public SkippedEntity(string fileName, SkipReason reason, ItemStatus status = ItemStatus.Skipped, string details = null)
        {
            FileName = fileName;
            Reason = reason;
            Status = status;
            Details = details;
        }

        public string FileName { get; }
        public SkipReason Reason { get; }
        public ItemStatus Status { get; }
        /// <summary>
        /// The CAD program's own words, e.g. the entity's BOMExcludReason.
        /// </summary>
        public string Details { get; }
    }

    /// <summary>
    /// Collects the entities skipped during one export, so the result dialog can list them. An
    /// import clears it first.
    /// </summary>
    public static class ErrorReporter
    {
        private static readonly List<SkippedEntity> entities = new List<SkippedEntity>();

        public static void ClearEntities()
        {
            lock (entities)
            {
                entities.Clear();
            }
        }

        public static void ReportEntity(SkippedEntity entity)
        {
            Log.Warn("ErrorReporter. '{0}' {1}: {2}. {3}", entity.FileName, entity.Status.GetDisplayName(), entity.Reason.GetDisplayName(), entity.Details);
            lock (entities)
            {
                entities.Add(entity);
            }
        }

        public static List<SkippedEntity> GetReportedItemsAsList()
        {
            lock (entities)
            {
                return entities.ToList();
            }
        }
    }
}
