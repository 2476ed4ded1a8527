// Replacement of the Jotunn library's identity (its plugin GUID), written for this project.
namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}
