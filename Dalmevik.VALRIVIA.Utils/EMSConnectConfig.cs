/*
 * Holds the host, port and version that EMSConnect combines into request URLs.
 */
namespace Dalmevik.VALRIVIA.Utils
{
  public class EMSConnectConfig
  {
    public string emsWSVersion = string.Empty;
    public string emsURL = string.Empty;
    public string emsPort = string.Empty;
  }
}
