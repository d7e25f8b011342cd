/*
 * Describes a table report over the MailServer data list to the reporting platform. Fixed metadata
 * properties identify the report and its source list, ReportColumns declares the typed columns,
 * and Templates supplies the HTML used to render each row. Every list-valued property builds a
 * fresh list on each read, so a caller that changes what it gets does not affect later reads.
 */
using Galmelio.Communications.Resources;
using Unibase.Platform.Analytics.Enums;
using Unibase.Platform.Analytics.Requests;
using Unibase.Platform.Keys;
using System.Collections.Generic;

namespace Galmelio.Communications.Providers.ReportProviders
{
    public class MailServerReportProvider
    {
        public string Assembly => "Galmelio.MailServer.ReportProviders.MailServerReportProvider,Galmelio.MailServer";
        public string ReportName => "MailServer";
        /// <summary>
        /// Identifies the report itself, while DataListUniqueKey below names the data list whose
        /// rows fill it.
        /// </summary>
        public UniqueKey UniqueKey => Reports.MailServer;

        public ReportType ReportType => ReportType.Table;

        public string StaticFilter => null;

        public string SearchColumns => "";

        public UniqueKey DataListUniqueKey => DataLists.MailServer;

        public string DateColumn => "";

        public string OnClick => "";
        public List<ReportColumn> ReportColumns
        {
            get
            {
                // Columns are added in the order shown, and all eleven share SortIndex 0, so the
                // only thing that sets them apart is their position in this list.
                var reportColumns = new List<ReportColumn>();

                // The declared types must match the data the list returns. Several columns here,
                // such as name, path and message, are marked Text.
                reportColumns.Add(new ReportColumn() { ReportColumnName = "success", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Int, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "id", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Int, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "name", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Text, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "path", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Text, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "modifyIndex", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Text, SortIndex = 0 });
                // subscribed and hidden are the only Bool columns, and success, id, total, unseen
                // and error are Int.
                reportColumns.Add(new ReportColumn() { ReportColumnName = "subscribed", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Bool, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "hidden", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Bool, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "total", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Int, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "unseen", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Int, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "error", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Int, SortIndex = 0 });
                reportColumns.Add(new ReportColumn() { ReportColumnName = "message", DataType = Unibase.Platform.DataLists.Enums.DataTypes.Text, SortIndex = 0 });
                return reportColumns;
            }
        }
        public List<TemplateView> Templates
        {
            get
            {
                // Holds a single template named MailServer, the same name as ReportName.
                List<TemplateView> TemplateViews = new List<TemplateView>();
                TemplateView template = null;

                // HeaderText draws one Rule Name heading, which its d-none d-md-block classes hide
                // below medium screens. TemplateText renders each row as a list item whose {{id}},
                // {{onclick}} and {{name}} placeholders are filled from that row, so the template
                // relies on the data list returning id and name fields.
                template = new TemplateView
                {
                    TemplateName = "MailServer",
                    HeaderText = "<div id='layout_list_header' class='font-14 d-none d-md-block'><strong><div class='row'><div class='col-sm-3'>Rule Name</div></div></strong></div>",
                    TemplateText = "<li class='list-group-item data-list-item'\tid='list-group-item-{{id}}'><input type='hidden'\tid='hf_list_Id'\tvalue='{{id}}' /><input type='hidden'\tid='hf_VersionGuid'\tvalue= /><a href='javascript:;' onclick={{onclick}}\tclass='text-light-60'><div class='row'><div class='col-sm-3'><span>{{name}}</span></div></div></a></li>"
                };
                // This one template is the whole list that is returned.
                TemplateViews.Add(template);
                return TemplateViews;
            }
        }
        public string ReportGroupName => "";


    }

}
