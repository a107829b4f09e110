/*
 * Outcome of one EMSConnect request; strings start empty, responseSuccess false.
 */
namespace Dalmevik.VALRIVIA.Utils
{
    public class EMSResponse
    {
        public bool responseSuccess;
        public string serverMessage = string.Empty;
        public string serverCode = string.Empty;
        public string successLocation = string.Empty;
    }
}
