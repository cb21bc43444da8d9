using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace JalbeNex.Helpers
{
    /// <summary>
    /// Reads and writes .ixlato project files as JSON. Failures are logged and reported only by
    /// the return value.
    /// </summary>
    public static class IXLATOFileHelper
    {
        // Nulls in a file are skipped, so every property keeps the empty value it starts with.
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static bool SaveIXLATOFile(string filePath, IXLATOProjectData data)
        {
            try
            {
                File.WriteAllText(filePath, JsonConvert.SerializeObject(data, _settings));
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"保存.ixlato失败：{ex.Message}");
                return false;
            }
        }

        public static IXLATOProjectData LoadIXLATOFile(string filePath)
        {
            try
            {
                return JsonConvert.DeserializeObject<IXLATOProjectData>(File.ReadAllText(filePath), _settings);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"加载.ixlato失败：{ex.Message}");
                return null;
            }
        }
    }
}
