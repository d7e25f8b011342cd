/*
 * Defines the Sms list report over the Sms data list: two columns, one HTML row template and a
 * click script that opens the clicked row's detail view. The {{name}} placeholders in OnClick and
 * in the template take per-row values named after data list columns (smsid, smsbody, versionguid,
 * appinstalledappid).
 */
using Galmelio.Communications.Resources;
using Unibase.Platform.Analytics.Enums;
using Unibase.Platform.Analytics.Providers;
using Unibase.Platform.Analytics.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects;
using System.Collections.Generic;

namespace Galmelio.Communication.Providers.ReportProviders
{
    public class SmsReportProvider : BaseReportProvider, IReportProvider
    {


        public string Assembly { get { return "Galmelio.Communication.Providers.ReportProviders.SmsReportProvider,Galmelio.Communication.Objects"; } }

        public string ReportName { get { return "Sms"; } }

        public UniqueKey UniqueKey { get { return Reports.Sms; } }

        public ReportType ReportType { get { return ReportType.List; } }

        public string StaticFilter { get { return null; } }

        /// <summary>
        /// Same key that SmsDataListProvider returns as its UniqueKey, so this report draws on the
        /// data list defined there.
        /// </summary>
        public UniqueKey DataListUniqueKey { get { return DataLists.Sms; } }

        public string DateColumn { get { return "" ; } }

        /// <summary>
        /// Passes the row's smsid and appinstalledappid to the platform's loadDetail helper, with
        /// null as the third argument. For example, a row with smsid 42 calls loadDetail(42,
        /// &lt;that row's app id&gt;, null).
        /// </summary>
        public string OnClick { get { return "Unibase.Platform.Helpers.NavigationHelper.Instance().loadDetail({{smsid}},{{appinstalledappid}},null);"; } }

        public List<ReportColumn> ReportColumns
        {
            get
            {
                // Builds a new list on each read, so changes a caller makes to a returned list
                // never reach later reads. Both columns share SortIndex 0.
                List<ReportColumn> list = new List<ReportColumn>();

                          list.Add(new ReportColumn { ReportColumnName = "smsid", DataType = DataType.Number, SortIndex = 0 });
                             list.Add(new ReportColumn { ReportColumnName = "smsbody", DataType = DataType.Text, SortIndex = 0 });
                      
            return list;

            }
        }

        public List<TemplateView> Templates
        {
            get
            {
                // The header has a single "Sms Body" cell in a col-sm-3 grid cell, which lines up
                // with the single col-sm-3 span in each row.
                var template = new List<TemplateView>();


                // The row template binds the {{smsid}}, {{versionguid}}, {{smsbody}} and
                // {{onclick}} placeholders.
                TemplateView rule = new TemplateView
                {
                    TemplateName = "Sms",

                    HeaderText = "<div id='layout_list_header' class='font-14 d-none d-md-block'><strong><div class='row'><div class='col-sm-3'>Sms Body</div></div></strong></div>",

                   TemplateText = "<li class='list-group-item data-list-item'	id='list-group-item-{{smsid}}'><input type='hidden'	id='hf_list_Id'	value='{{smsid}}' /><input type='hidden'	id='hf_VersionGuid'	value={{versionguid}} /><a href='javascript:;' onclick={{onclick}}	class='text-light-60'><div class='row'><div class='col-sm-3'><span>{{smsbody}}</span></div></div></a></li>"

                };
                // Only one template is returned, named "Sms" like ReportName.
                template.Add(rule);
                return template;



            }
        }
        public string ReportGroupName { get { return ""; } }
        public string SearchColumns { get { return null; } }
    }
}
