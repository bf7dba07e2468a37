// Plain stand-in of the NXOpen UF layer (ribbons, object cycling) for running the add-in here; not the real host.
// CycleObjsInPart walks the bodies a host added with Part.AddBody; Ui.Ribbons lists the ribbons created and not removed.
using System;
using System.Collections.Generic;

namespace NXOpen.UF
{
    public enum UF_UI_RIBBON_LAYOUT_e { UF_UI_RIBBON_LAYOUT_BUTTON_LABEL }

    public static class UFConstants
    {
        public const int UF_solid_type = 1;
        public const int UF_solid_body_subtype = 1;
    }

    public class UFSession
    {
        private static readonly UFSession theUFSession = new UFSession();

        public static UFSession GetUFSession() => theUFSession;

        public UFUi Ui { get; } = new UFUi();
        public UFObj Obj { get; } = new UFObj();
    }

    public class UFUi
    {
        private int lastHandle;

        public Dictionary<IntPtr, string> Ribbons { get; } = new Dictionary<IntPtr, string>();

        public void CreateRibbon(string fileName, UF_UI_RIBBON_LAYOUT_e layout, out IntPtr ribbon)
        {
            ribbon = new IntPtr(++lastHandle);
            Ribbons[ribbon] = fileName;
        }

        public void RemoveRibbon(IntPtr ribbon)
        {
            if (!Ribbons.Remove(ribbon)) throw new NXException("No ribbon " + ribbon);
        }
    }

    public class UFObj
    {
        private static TaggedObject Find(Tag tag) => Session.GetSession().GetObjectManager().GetTaggedObject(tag);

        public void CycleObjsInPart(Tag part, int type, ref Tag obj)
        {
            var owner = Find(part) as Part ?? throw new NXException("Tag " + (uint)part + " is not a part");
            var bodies = type == UFConstants.UF_solid_type ? owner.Bodies : new List<Body>();
            var current = obj;
            int index = obj == Tag.Null ? -1 : bodies.FindIndex(b => b.Tag == current);
            obj = (obj == Tag.Null || index >= 0) && index + 1 < bodies.Count ? bodies[index + 1].Tag : Tag.Null;
        }

        public void AskTypeAndSubtype(Tag obj, ref int type, ref int subtype)
        {
            bool body = Find(obj) is Body;
            type = body ? UFConstants.UF_solid_type : 0;
            subtype = body ? UFConstants.UF_solid_body_subtype : 0;
        }
    }
}
