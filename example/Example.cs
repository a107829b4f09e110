/*
 * Runs in one of two modes. With pdf2svg it converts one PDF page to SVG through
 * CKCSPdfCnv.MixCS_PDf2SVG and prints the value it returns. In any other case it makes one EMS
 * web-service call, built from the URL, port and version, the method name and the service path,
 * and then prints the success flag, server code, location and message from emsResponse.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Dalmevik.VALRIVIA.Utils;
using MDCSPdfCnv;

namespace Example
{
    public static class Example
    {
        // Example.exe pdf2svg IN.pdf OUT.svg PAGE [PASSWORD [VECT]]
        // Example.exe ems URL PORT VERSION METHOD WEBSERVICE [JSESSIONID=id | <message/> | name=value ...]
        public static void Main(string[] args)
        {
            if (args[0] == "pdf2svg")
            {
                // Arguments go in as input path, output path, password (args[4] or ""), page and
                // vect (args[5] or 0), so "pdf2svg a.pdf b.svg 2" converts page 2 with no password
                // and vect 0.
                Console.WriteLine(CKCSPdfCnv.MixCS_PDf2SVG(args[1], args[2], args.Length > 4 ? args[4] : "", int.Parse(args[3]), args.Length > 5 ? int.Parse(args[5]) : 0));
                return;
            }
            EMSConnectConfig config = new EMSConnectConfig { emsURL = args[1], emsPort = args[2], emsWSVersion = args[3] };
            EMSConnect ems = new EMSConnect();
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string message = null;
            // Extra arguments start at index 6, and each is sorted by its prefix.
            for (int i = 6; i < args.Length; i++)
            {
                if (args[i].StartsWith("JSESSIONID="))
                    ems.EMSSessionId = args[i].Substring("JSESSIONID=".Length);
                else if (args[i].StartsWith("<"))
                    message = args[i];
                else
                    parameters.Add(args[i].Split('=')[0], args[i].Substring(args[i].IndexOf('=') + 1));
            }
            // Method names are case-sensitive, and any name other than these four sends no
            // request.
            switch (args[4])
            {
                case "GET": ems.Get(config, message, args[5], parameters); break;
                case "POST":
                    // A POST without a message sends an empty string, while one with a message
                    // must be well-formed XML or XDocument.Parse throws.
                    if (message == null) ems.Post(config, "", args[5], parameters);
                    else ems.Post(config, XDocument.Parse(message), args[5], parameters);
                    break;
                case "PUT": ems.Put(config, message, args[5], parameters); break;
                case "DELETE": ems.Delete(config, message, args[5], parameters); break;
            }
            Console.WriteLine(ems.emsResponse.responseSuccess + " " + ems.emsResponse.serverCode + " " + ems.emsResponse.successLocation);
            Console.WriteLine(ems.emsResponse.serverMessage);
        }
    }
}
