// Plain stand-in of the NXOpen session and part collection for running the add-in here; not the real host.
// A host makes a part the work part with Parts.Work = part (also the display part when none is shown yet), or with
// SetActiveDisplay(part, ..., SameAsDisplay, out _); the work-part-changed handlers then run with the new work part.
using System;
using System.Collections.Generic;

namespace NXOpen
{
    public enum DisplayPartOption { AllowAdditional }

    public enum PartDisplayPartWorkPartOption { UseLast, SameAsDisplay }

    public class PartLoadStatus { }

    public class LicenseManager
    {
        public void ReleaseAll(object owner) { }
    }

    public class Session
    {
        public enum LibraryUnloadOption { AtTermination }

        private static readonly Session theSession = new Session();
        private readonly Utilities.TaggedObjectManager objectManager = new Utilities.TaggedObjectManager();

        public static Session GetSession() => theSession;

        public PartCollection Parts { get; } = new PartCollection();
        public LicenseManager LicenseManager { get; } = new LicenseManager();
        public DexManager DexManager { get; } = new DexManager();

        public string GetEnvironmentVariableValue(string name) => Environment.GetEnvironmentVariable(name);

        public Utilities.TaggedObjectManager GetObjectManager() => objectManager;
    }

    public class PartCollection
    {
        private readonly List<Action<BasePart>> workPartChangedHandlers = new List<Action<BasePart>>();
        private Part work;

        public Part Display { get; private set; }

        public Part Work
        {
            get => work;
            set
            {
                if (work == value) return;
                work = value;
                if (Display == null) Display = value;
                foreach (var handler in workPartChangedHandlers.ToArray())
                    handler(value);
            }
        }

        public void AddWorkPartChangedHandler(Action<BasePart> handler) => workPartChangedHandlers.Add(handler);

        public void SetActiveDisplay(Part part, DisplayPartOption option, PartDisplayPartWorkPartOption workPartOption, out PartLoadStatus loadStatus)
        {
            Display = part;
            if (workPartOption == PartDisplayPartWorkPartOption.SameAsDisplay)
                Work = part;
            loadStatus = new PartLoadStatus();
        }
    }
}

namespace NXOpen.Utilities
{
    public class TaggedObjectManager
    {
        public TaggedObject GetTaggedObject(Tag tag)
        {
            lock (TaggedObject.Registry)
            {
                if (TaggedObject.Registry.TryGetValue(tag, out var obj)) return obj;
            }
            throw new NXException("No object has tag " + (uint)tag);
        }
    }
}
