/*
 * Sends HTTP requests to an EMS web service and stores the outcome of the latest call in
 * emsResponse. Each public verb method builds the endpoint URL from an EMSConnectConfig and passes
 * it to httpConnect. httpConnect creates a new HttpClient, sets the Accept header and an optional
 * session cookie, and blocks on the request. It then hands the response to updateResponse. A
 * session id set through EMSSessionId is sent with every later request. Each call replaces
 * emsResponse, so read it before the next call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Dalmevik.VALRIVIA.Utils
{
    public class EMSConnect
    {
        /// <summary>
        /// While this equals string.Empty, no Cookie header is added to requests.
        /// </summary>
        private string emsSessionId = string.Empty;
        /// <summary>
        /// Null until the first request; a new instance is assigned at the start of each
        /// httpConnect.
        /// </summary>
        public EMSResponse emsResponse;

        public string EMSSessionId
        {
            get { return emsSessionId; }
            set { emsSessionId = value; }
        }
        /// <summary>
        /// Sent as the Accept header on every request.
        /// </summary>
        static string version = "application/vnd.ems.v12";

        public void Put(
          EMSConnectConfig config,
          string message,
          string webservice,
          Dictionary<string, string> parameters)
        {
            string url = config.emsURL.Replace("/ems", "");
            string emsURL = url + ":" + config.emsPort + "/ems/" + config.emsWSVersion + webservice;
            httpConnect(emsURL, message, HttpMethod.Put, parameters);
        }

        public void Delete(
          EMSConnectConfig config,
          string message,
          string webservice,
          Dictionary<string, string> parameters)
        {
            string url = config.emsURL.Replace("/ems", "");
            string emsURL = url + ":" + config.emsPort + "/ems/" + config.emsWSVersion + webservice;
            httpConnect(emsURL, message, HttpMethod.Delete, parameters);
        }

        public void Get(
          EMSConnectConfig config,
          string message,
          string webservice,
          Dictionary<string, string> parameters)
        {
            string url = config.emsURL.Replace("/ems", "");
            string emsURL = url + ":" + config.emsPort + "/ems/" + config.emsWSVersion + webservice;
            httpConnect(emsURL, message, HttpMethod.Get, parameters);
        }

        public void Post(
          EMSConnectConfig config,
          string message,
          string webservice,
          Dictionary<string, string> parameters)
        {
            string emsURL;
            string url = config.emsURL.Replace("/ems", "");

            if (webservice.Contains("/verifyLogin.xml"))
                emsURL = url + ":" + config.emsPort + "/ems" + webservice;
            else if (webservice.Contains("/createRevocationRequest.xml"))
                emsURL = url + ":" + config.emsPort + "/ems" + webservice;
            else if (webservice.Contains("/uploadRevocationOutput.xml"))
                emsURL = url + ":" + config.emsPort + "/ems" + webservice;
            else    
                emsURL = url + ":" + config.emsPort + "/ems/" + config.emsWSVersion + webservice;

            httpConnect(emsURL, message, HttpMethod.Post, parameters);
        }

        public void Post(
          EMSConnectConfig config,
          XDocument message,
          string webservice,
          Dictionary<string, string> parameters)
        {
            // XDocument.ToString leaves out the XML declaration.
            Post(config, message.ToString(), webservice, parameters);
        }

        private void httpConnect(
          string emsURL,
          string message,
          HttpMethod method,
          Dictionary<string, string> parameters)
        {
          
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler();
                // With cookies off, the session is carried only by the Cookie header added below.
                httpClientHandler.UseCookies = false;
                HttpClient httpClient = new HttpClient(httpClientHandler);
                emsResponse = new EMSResponse();
                FormUrlEncodedContent encodedContent = null;
                StringContent stringContent = null;
                httpClient.BaseAddress = new Uri(emsURL);
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Add("Accept", version);
                // For POST, form content built from parameters wins over the message body; if both
                // are empty the request has no content.
                if (parameters != null && parameters.Count != 0)
                    encodedContent = new FormUrlEncodedContent(parameters);
                if (message != null && message.Length != 0)
                    stringContent = new StringContent(message);
                if (emsSessionId != string.Empty)
                    httpClient.DefaultRequestHeaders.Add("Cookie", "JSESSIONID=" + emsSessionId);
              
                if (method == HttpMethod.Post)
                {
                    using (HttpResponseMessage response = httpClient.PostAsync(emsURL, (HttpContent)encodedContent ?? stringContent).Result)
                        updateResponse(response);
                }
                if (method == HttpMethod.Get)
                {
                    if (parameters != null && parameters.Count != 0)
                    {
                        // Parameters {a:"1", b:"x y"} give "?a=1&b=x+y", because form encoding
                        // turns spaces into '+'.
                        string queryURL = emsURL + "?" + new FormUrlEncodedContent(parameters).ReadAsStringAsync().Result;
                        httpClient.BaseAddress = new Uri(queryURL);
                        using (HttpResponseMessage response = httpClient.GetAsync(queryURL).Result)
                            updateResponse(response);
                    }
                    if (parameters == null || parameters.Count == 0)
                    {
                        httpClient.BaseAddress = new Uri(emsURL);
                        using (HttpResponseMessage response = httpClient.GetAsync(emsURL).Result)
                            updateResponse(response);
                    }
                }
                if (method == HttpMethod.Delete)
                {
                    // DELETE sends neither the message nor the parameters.
                    using (HttpResponseMessage response = httpClient.DeleteAsync(emsURL).Result)
                        updateResponse(response);
                }
                if (method == HttpMethod.Put)
                {
                    // PUT sends only the message body; parameters are not used.
                    using (HttpResponseMessage response = httpClient.PutAsync(emsURL, stringContent).Result)
                        updateResponse(response);
                }
           
                // Reached only when no exception was thrown.
                httpClient.Dispose();
            }
            catch (AggregateException aggregate) when (aggregate.InnerException is HttpRequestException ex)
            {
                // Only an AggregateException wrapping an HttpRequestException is caught here, such
                // as a connection failure surfacing through .Result; other exceptions propagate.
                // In this case serverCode holds the exception text instead of a status name, and
                // responseSuccess stays false.
                emsResponse.serverMessage = ex.InnerException.Message;
                emsResponse.serverCode = ex.Message;
            }
        }

        public async Task<string> getMessage(HttpResponseMessage messageFromServer)
        {
            return  await messageFromServer.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Status codes are stored by enum name, e.g. "OK" or "NotFound". responseSuccess is only
        /// ever set to true here; it starts false because emsResponse is new for each request.
        /// </summary>
        private void updateResponse(HttpResponseMessage response)
        {
            emsResponse.serverMessage = getMessage(response).Result;
            emsResponse.serverCode = response.StatusCode.ToString();
            if (response.IsSuccessStatusCode)
                emsResponse.responseSuccess = true;
            // When there is no Location header, Location is null and ToString throws; the
            // exception is swallowed and successLocation stays empty.
            try
            {
                emsResponse.successLocation = response.Headers.Location.ToString();
            }
            catch
            {
                //nop
            }
        }
    }
}
