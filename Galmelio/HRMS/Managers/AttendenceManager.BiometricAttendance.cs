/*
 * Imports a batch of biometric attendance records into check-ins or check-outs. The payload
 * carries a JSON list under "Attendances" and two flags that pick the mode for the whole batch.
 * Each record's device id is resolved to an employee, and the work is handed to
 * SaveCheckInDetailsAsync or SaveCheckOutDetailsAsync from the class's other parts. Records whose
 * device id matches no employee are skipped without error.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.HRMS.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Dynamic;
using System.Text.Json;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Platform.GPS;
namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
       

        public async Task<ActionResponse> SaveBiometricAttendance(ActionRequest request, dynamic obj)
        {
                SelectRequest selectRequest = new(request.Transaction) { Identity = request.Identity };
                var employeemanager = Unibase.Dependency.DependencyConfig.Resolve<IEmployeeManager>();
                var appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();


                string jsonString = obj["Attendances"].ToString();
                // Convert.ToBoolean accepts only "True"/"False" (any case), so any other text
                // makes it throw and stops the whole batch before any record is saved.
                bool ischeckin = Convert.ToBoolean(obj["IsCheckIn"].ToString());
                bool ischeckout = Convert.ToBoolean(obj["IsCheckOut"].ToString());
                // Case-insensitive matching lets payload keys such as "checkin" bind to CheckIn.
                var data = System.Text.Json.JsonSerializer.Deserialize<List<BiometricAttendance>>(jsonString, new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                 
                for (int i = 0; i < data.Count(); i++)
                {
                    var bioattendance = data[i];
                         
                    var empid = bioattendance.Date;
                    var empcode = bioattendance.AttendanceDeviceId;
                    var checkin = bioattendance.CheckIn;
                    var checkout = bioattendance.CheckOut;

                    var employee = await employeemanager.GetEmployeeByAttendanceDeviceId(selectRequest, empcode);

                    long employeeid = 0;
                    long attendenceid = 0;
                    string AttendanceDeviceId = "";

                    if (employee.Result != null)
                    {

                        employeeid = employee.Result.EmployeeId;
                        AttendanceDeviceId= employee.Result.Code;
                        // If both flags are true, check-in wins; if neither is, matched records
                        // are read but nothing is saved.
                        if (ischeckin)
                        {
                            dynamic request1 = new ExpandoObject();
                            request1.Userid = employeeid;
                            request1.CheckIn = checkin;
                            request1.AttendanceTypeId = 2;
                           
                           await SaveCheckInDetailsAsync(request, request1);
                        }
                        else if (ischeckout)
                        {
                            // Check-out needs an existing login: when the lookup returns no rows
                            // the record is dropped, and when it returns several only the first is
                            // used.
                            var info = await getLoginDetailsAsync(selectRequest, employee.Result.EmployeeId, empid);
                            if (info.Result.Count > 0)
                            {
                                attendenceid = info.Result[0].AttendanceId;
                                var checkin1 = info.Result[0].CheckIn;
                                var attendancelogId = info.Result[0].AttendancelogId;

                                dynamic request2 = new ExpandoObject();
                                request2.userid = employeeid;
                                request2.CheckOut  = checkout;
                                // Startdate comes from the stored check-in, not from the device
                                // record.
                                request2.Startdate = checkin1;
                                request2.AttendanceTypeId = 2;
                                request2.Attendenceid = attendenceid;
                                request2.Attendencelogid = attendancelogId;

                               await SaveCheckOutDetailsAsync(request, request2);
                            }
                        }
                    }
                }
                // Success is returned once the loop ends, whether or not any record matched or was
                // saved.
                return ActionResponse.CreateSuccessResponse("Saved Successfully", "");
        }
    }
}
