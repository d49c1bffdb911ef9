/*
 * Flat rows that describe a section map: each row is either a section or a question placed in a
 * section, with its parent section id and sort order. SectionMapItem reads a list of these rows to
 * build its tree, treating rows without a QuestionID as sections. SectionMapItemInfos is only a
 * named list of the rows.
 */
using System;
using System.Collections.Generic;

using Landscape.Data;
using LandscapeHelper;

namespace ProValPlugin
{
    public class SectionMapItemInfos : List<SectionMapItemInfo>
    {
        public SectionMapItemInfos()
        {
        }
    }

    public class SectionMapItemInfo
    {
        /// <summary>
        /// A section row, whose QuestionID stays null.
        /// </summary>
        public SectionMapItemInfo(Guid sectionID, Guid? parentSectionID, string sectionName, int order)
        {
            SectionID = sectionID;
            ParentSectionID = parentSectionID;
            SectionName = sectionName;
            Order = order;
        }
        /// <summary>
        /// A question row; a null questionID here still makes SectionMapItem treat the row as a
        /// section.
        /// </summary>
        public SectionMapItemInfo(Guid sectionID, Guid? parentSectionID, Guid? questionID, string questionName, int order)
        {
            SectionID = sectionID;
            ParentSectionID = parentSectionID;
            QuestionID = questionID;
            QuestionName = questionName;
            Order = order;
        }

        public Guid SectionID { get; set; }
        public Guid? ParentSectionID { get; set; }
        public Guid? QuestionID { get; set; }
        public string SectionName { get; set; }
        public string QuestionName { get; set; }

        public int Order { get; set; }
    }
}
