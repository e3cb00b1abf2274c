/*
 * Holds the feedback settings saved with the install configuration: an upload URL and a
 * NormalizeStatistics pair of flags, both XML-serializable with nullable roots.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model {
  [Serializable]
  [XmlRoot(IsNullable = true)]
  public class Feedback {
    private string uploadUrl;
    public string UploadUrl {
      get { return uploadUrl; }
      set { uploadUrl = value; }
    }
    
    private NormalizeStatistics normalizeStatistics;
    public NormalizeStatistics NormalizeStatistics {
      get { return normalizeStatistics; }
      set { normalizeStatistics = value;}
    }

    /// <summary>
    /// Gives a fully populated instance with an empty URL, AutoDelete on and AutoUpload off. The
    /// lazy Install.Feedback getter uses the plain constructor instead, which leaves both
    /// properties null.
    /// </summary>
    public static Feedback CreateEmpty() {
      return new Feedback {
        UploadUrl = "",
        NormalizeStatistics = new NormalizeStatistics {
          AutoDelete = true,
          AutoUpload = false
         }
       };
    } 
  }

  [Serializable]
  [XmlRoot(IsNullable = true)]
  public class NormalizeStatistics {
    private bool autoDelete;
    public bool AutoDelete {
      get { return autoDelete; }
      set { autoDelete = value;}
    }

    private bool autoUpload;
    public bool AutoUpload {
      get { return autoUpload; }
      set { autoUpload = value; }
    }

  }
}
