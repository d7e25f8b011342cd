/*
 * Defines fixed integer codes 1 to 8 for attendance types, with int as the underlying type.
 */
namespace Galmelio.HRMS.Enums
{
    public enum AttendanceTypes : int
    {
        WebCheckin = 1,
        Biometric = 2,
        GeoFencing = 3,
        Regularization = 4,
        PresentbyDefault = 5,
        Manual = 6,
        CheckIn = 7,
        CheckOut = 8
    }
}
