/*
 * Parameter type with no members, used in IDevice's parameter arrays.
 */
namespace QuaneRen.Devices.IO
{
    public class Parameter
    {
    }
}
