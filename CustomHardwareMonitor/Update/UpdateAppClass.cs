/*
 * Describes one update entry from a JSON list, and downloads and parses that list from a URL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace CustomHardwareMonitor.Update
{
  public class UpdateAppClass
  {
    [JsonProperty("id")]
    public int Id;          //更新ID

    [JsonProperty("app_name")]
    public string AppName;  //アプリケーションのバージョン

    [JsonProperty("download_url")]
    public string DownloadURL;  //ダウンロードURL

    [JsonProperty("text")]
    public string Text;         //更新時のテキスト

    [JsonProperty("update_date")]
    public long UpdateDateLong;   //更新日

    public DateTime UpdateDate
    {
      get
      {
        // UpdateDateLong is seconds since the Unix epoch in UTC; for example, 3600 is one hour
        // after it, and the result is then shifted to the local time zone.
        var time = DateTimeOffset.FromUnixTimeSeconds(this.UpdateDateLong);

        time = time.ToLocalTime();
        return time.DateTime;
      }
    }

    internal static List<UpdateAppClass> Analysis(string url)
    {
      System.Net.WebClient wc = new System.Net.WebClient();
      List<UpdateAppClass> updates = null;

      wc.Encoding = Encoding.UTF8;
      try
      {
        updates = JsonConvert.DeserializeObject<List<UpdateAppClass>>(wc.DownloadString(url).Replace("\\/", "/"));
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }

      wc.Dispose();

      return updates;
    }
  }
}
