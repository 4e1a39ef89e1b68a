/*
 * Carries a save outcome: the success flag, the path and a message.
 */
namespace TELRALOR.Common.Objects.ServiceHelpers
{
    public class SaveResult
    {
        public bool IsSuccessful { get; set; }
        public string Path { get; set; }
        public string Message { get; set; }
    }
}
