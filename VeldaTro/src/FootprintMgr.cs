/*
 * Keeps one shared list of template footprints and hands out copies made by each template's Clone,
 * either all of them as a list or a single one looked up by name. The templates are built once, in
 * the private constructor, and are reached only through the static Instance.
 */
using System.Collections.Generic;

namespace VeldaTro
{
    public class FootprintMgr
    {
        /// <summary>
        /// Built once when the class is first used; the private constructor means no other instance
        /// can be made.
        /// </summary>
        private static readonly FootprintMgr _instance = new FootprintMgr();
        private List<Footprint> TemplateFootprints { get; set; }

        public static FootprintMgr Instance
        {
            get
            {
                return _instance;
            }
        }

        private FootprintMgr()
        {
            // The order in which templates are added here is the order FootprintTypeList returns
            // them in.
            this.TemplateFootprints = new List<Footprint>();
            this.TemplateFootprints.Add(new SofttouchFootprint());
            this.TemplateFootprints.Add(new CustomLAPodFootprint());
        }

        public List<Footprint> FootprintTypeList
        {
            get
            {
                // A new list is built on each get, so adding to or removing from it leaves the
                // templates untouched.
                List<Footprint> result = new List<Footprint>();
                foreach (Footprint footprint in this.TemplateFootprints)
                {
                    result.Add(footprint.Clone());
                }

                return result;
            }
        }

        public Footprint CreateFootprintByName(string footprintName)
        {
            foreach (Footprint footprint in this.TemplateFootprints)
            {
                // Exact, case-sensitive string match; the first template whose name matches wins.
                if (footprint.Name == footprintName)
                {
                    return footprint.Clone();
                }
            }

            // Returned when no template name matches.
            return null;
        }
    }
}
