/*
 * Collects what Foxit auto-tagging reports while FoxitTagger runs StartTagDocument. Each Report
 * call prints the element to the console and files its rectangle and confidence under its page
 * index and category in one nested map. The map lives as long as the callback object and grows
 * with every report. ResetResult empties it, and it is called only from the finalizer. The two
 * string helpers only turn enum values into readable labels for the console line.
 */
using foxit.addon.accessibility;
using foxit.common.fxcrt;
using foxit.pdf;
using foxit.pdf.objects;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using foxit.common;

namespace CEActPdfTagging.Helpers
{
    /// <summary>
    /// One reported element: its bounding rectangle on the page and the confidence the tagger gave
    /// it. The category and page are kept by the map keys instead.
    /// </summary>
    public class AutoTag_ReportElemRectCon
    {
        public RectF rcRect;
        public TaggedPDFCallback.ReportConfidence eConfidence;
    }

    class TaggedPDFCallbackImpl : TaggedPDFCallback
    {
        // map<page_index, map<type, list<element_rect_confidence> > >
        private Dictionary<int, Dictionary<TaggedPDFCallback.ReportCategory, List<AutoTag_ReportElemRectCon>>> result_map_;
        public TaggedPDFCallbackImpl()
        {
            result_map_ = new Dictionary<int, Dictionary<TaggedPDFCallback.ReportCategory, List<AutoTag_ReportElemRectCon>>>();
        }

        ~TaggedPDFCallbackImpl()
        {
            ResetResult();
        }

        public override void Release()
        {

        }

        /// <summary>
        /// Maps a category to the label printed by Report. Values not listed fall to the default
        /// branch and print as blank text.
        /// </summary>
        private static string GetReportCategoryString(TaggedPDFCallback.ReportCategory type)
        {
            string type_str = "";
            switch (type)
            {
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryRegion:
                    type_str = "Region";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryArtifact:
                    type_str = "Artifact";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryParagraph:
                    type_str = "Paragraph";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryListItem:
                    type_str = "List Item";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryFigure:
                    type_str = "Figure";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryTable:
                    type_str = "Table";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryTableRow:
                    type_str = "Table Row";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryTableHeader:
                    type_str = "Table Header";
                    break;
                case TaggedPDFCallback.ReportCategory.e_ReportCategoryTOCITEM:
                    type_str = "Toc Item";
                    break;
                default:
                    break;
            }

            return type_str;
        }

        /// <summary>
        /// Same pattern for confidence levels, from High down to Low. Unlisted values print blank.
        /// </summary>
        private static string GetReportConfidenceString(TaggedPDFCallback.ReportConfidence type)
        {
            string type_str = "";
            switch (type)
            {
                case TaggedPDFCallback.ReportConfidence.e_ConfidenceHigh:
                    type_str = "High";
                    break;
                case TaggedPDFCallback.ReportConfidence.e_ConfidenceMediumHigh:
                    type_str = "Medium High";
                    break;
                case TaggedPDFCallback.ReportConfidence.e_ConfidenceMedium:
                    type_str = "Medium";
                    break;
                case TaggedPDFCallback.ReportConfidence.e_ConfidenceMediumLow:
                    type_str = "Medium Low";
                    break;
                case TaggedPDFCallback.ReportConfidence.e_ConfidenceLow:
                    type_str = "Low";
                    break;
                default:
                    break;
            }
            return type_str;
        }

        /// <summary>
        /// Called by the tagger once per detected element. The rectangle is printed in left, top,
        /// right, bottom order, then stored. Nothing checks for repeats, so the same element
        /// reported twice is kept twice.
        /// </summary>
        public override void Report(TaggedPDFCallback.ReportCategory category, TaggedPDFCallback.ReportConfidence confidence, int page_index, RectF rect)
        {
            string report_str = "Page Index:{0} , ReportCategory:{1} , ReportConfidence:{2} , Rect: [{3}, {4}, {5}, {6}]\n";
            Console.WriteLine(report_str, page_index, GetReportCategoryString(category), GetReportConfidenceString(confidence), rect.left, rect.top, rect.right, rect.bottom);

            AutoTag_ReportElemRectCon elem = new AutoTag_ReportElemRectCon();
            elem.rcRect = rect;
            elem.eConfidence = confidence;

            Dictionary<TaggedPDFCallback.ReportCategory, List<AutoTag_ReportElemRectCon>> type_map = null;
            List<AutoTag_ReportElemRectCon> elem_list = null;
            // Three cases follow. For example, a first report of a Paragraph on page 2 builds a
            // new list, a new category map and the page entry, then returns. A later Figure on
            // page 2 finds the page but not the category and falls through to create a new list. A
            // second Paragraph on page 2 is appended to the existing list.
            if (!result_map_.ContainsKey(page_index))
            {
                elem_list = new List<AutoTag_ReportElemRectCon> ();
                elem_list.Add(elem);
                type_map = new Dictionary<TaggedPDFCallback.ReportCategory, List<AutoTag_ReportElemRectCon>>();
                type_map.Add(category, elem_list);
                result_map_.Add(page_index, type_map);
                return;
            }

            type_map = result_map_[page_index];
            if (type_map.ContainsKey(category))
            {
                elem_list = type_map[category];
                elem_list.Add(elem);
                return;
            }

            elem_list = new List<AutoTag_ReportElemRectCon>();
            elem_list.Add(elem);
            type_map.Add(category, elem_list);
        }

        /// <summary>
        /// Hands out the live map itself, not a snapshot. Changes made by a caller show up here,
        /// and later reports show up to the caller.
        /// </summary>
        private Dictionary<int, Dictionary<TaggedPDFCallback.ReportCategory, List<AutoTag_ReportElemRectCon>>> GetResult()
        {
            return result_map_;
        }

        /// <summary>
        /// Empties the inner lists first, then each category map, then the page map. The map object
        /// itself stays usable afterwards.
        /// </summary>
        private void ResetResult()
        {
            foreach (Dictionary<TaggedPDFCallback.ReportCategory, List<AutoTag_ReportElemRectCon>> type_map in result_map_.Values)
            {
                foreach (List<AutoTag_ReportElemRectCon> elem_list in type_map.Values) elem_list.Clear();
                type_map.Clear();
            }
            result_map_.Clear();
        }


    }
}
