/*
 * Deserializes JSON into T or List<T> with Json.NET, reading from a URL, a file or a string. Only
 * the URL and string variants turn parse errors into default(T), which is null for reference
 * types. Download errors, and any file or parse error in the path variants, reach the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ValtaLor.T4RDock.Services.Utils
{
    public class JsonDeserializer<T>
    {
        public static T DeserializeJsonFromUrl(string url)
        {
            using (WebClient wc = new WebClient())
            {
                byte[] bytes = wc.DownloadData(url);
                // The body is decoded as UTF-8 whatever encoding the server declares.
                string json = Encoding.UTF8.GetString(bytes);
                try
                {
                    return JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception)
                {
                    return default(T);
                }
            }
        }

        public static List<T> DeserializeJsonFromPathList(string path)
        {
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path));
        }

        public static T DeserializeJsonFromPath(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public static T DeserializeJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
