/*
 * Holds three XML-serializable settings sections that Install exposes through lazy getters:
 * license data, ServiceNow timing and proxy settings, and stored-procedure mapping parallelism.
 * All three are get/set holders with field defaults, and only MappingSp changes values on read.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
  [Serializable]
  [XmlRoot(IsNullable = true)]
  public class License
  {
    /// <summary>
    /// String fields default to empty and the ID fields default to 0, so a License created by
    /// Install's lazy getter has no null members.
    /// </summary>
    private string m_CompanyName = "";
    public string CompanyName { get { return m_CompanyName; } set { m_CompanyName = value; } }

    private string m_ActivationKey = "";
    public string ActivationKey { get { return m_ActivationKey; } set { m_ActivationKey = value; } }

    private string m_RequestKeyUrl = "";
    public string RequestKeyUrl { get { return m_RequestKeyUrl; } set { m_RequestKeyUrl = value; } }

    private int m_NCM2007ID = 0;
    public int NCM2007ID { get { return m_NCM2007ID; } set { m_NCM2007ID = value; } }

    private int m_NCM2012ID = 0;
    public int NCM2012ID { get { return m_NCM2012ID; } set { m_NCM2012ID = value; } }

    private string m_Version = "";
    public string Version { get { return m_Version; } set { m_Version = value; } }
  }

  [Serializable]
  [XmlRoot(IsNullable = true)]
  public class ServiceNow {
    /// <summary>
    /// All ServiceNow durations are doubles in minutes, so fractions are allowed. The default
    /// status-check interval of 0.5 is 30 seconds, and the default of 120 is two hours.
    /// </summary>
    private double m_OperationTimeoutInMinute = 120;
    public double OperationTimeoutInMinute { get { return m_OperationTimeoutInMinute; } set { m_OperationTimeoutInMinute = value; } }

    private double m_FileAccessTimeoutInMinute = 15;
    public double FileAccessTimeoutInMinute { get { return m_FileAccessTimeoutInMinute; } set { m_FileAccessTimeoutInMinute = value; } }

    private double m_CheckStatusTimeSpanInMinute = 0.5;
    public double CheckStatusTimeSpanInMinute { get { return m_CheckStatusTimeSpanInMinute; } set { m_CheckStatusTimeSpanInMinute = value; } }

    private double m_ConnectOpenTimeoutInMinute = 1;
    public double ConnectOpenTimeoutInMinute { get { return m_ConnectOpenTimeoutInMinute; } set { m_ConnectOpenTimeoutInMinute = value; } }

    private double m_ConnectCloseTimeoutInMinute = 1;
    public double ConnectCloseTimeoutInMinute { get { return m_ConnectCloseTimeoutInMinute; } set { m_ConnectCloseTimeoutInMinute = value; } }

    private double m_ConnectSendTimeoutInMinute = 1;
    public double ConnectSendTimeoutInMinute { get { return m_ConnectSendTimeoutInMinute; } set { m_ConnectSendTimeoutInMinute = value; } }

    private double m_ConnectReceiveTimeoutInMinute = 10;
    public double ConnectReceiveTimeoutInMinute { get { return m_ConnectReceiveTimeoutInMinute; } set { m_ConnectReceiveTimeoutInMinute = value; } }

    private string m_ProxyType = "";
    public string ProxyType { get { return m_ProxyType; } set { m_ProxyType = value; } }
  }
  
  [Serializable]
  [XmlRoot(IsNullable = true)]
  public class MappingSp {
    private int m_ParallelCount = 4;
    /// <summary>
    /// Follows the same rule as Install.ParallelCount: values below -1 read as -1. Its own default
    /// of 4 differs from the 1 set by Install's lazy MappingSp getter.
    /// </summary>
    public int ParallelCount { get { return m_ParallelCount < -1 ? -1 : m_ParallelCount; }
                               set { m_ParallelCount = value; } }

    private string m_ParallelSpPostfixList;
    /// <summary>
    /// Null reads as an empty string. The value is one string, and Install's lazy default joins
    /// three suffixes with commas.
    /// </summary>
    public string NonParallelSpPostfixList { get { return m_ParallelSpPostfixList ?? ""; } set { m_ParallelSpPostfixList = value; } }
  }
}
