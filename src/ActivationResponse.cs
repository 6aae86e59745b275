/*
 * Fetches an activation answer for a product, unlock code, hardware id and build over HTTP, then
 * reads its XML into string fields. The constructor does all the work in order: ReadUrl returns
 * the response body as one string, and ParseResponse copies the text of recognised child elements
 * of the root into the matching fields. Anything not found stays empty, and ToString renders most
 * of the fields for display.
 */
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

class ActivationResponse
{
    /// <summary>
    /// Blocks until the whole response body has been read; errors from the request or the stream
    /// reach the caller.
    /// </summary>
    private string ReadUrl(long productId,
        string unlockCode, string hardwareId, string majorbuild)
    {
        // The three string arguments pass through Module1.PercentEncode before going into the
        // query, while productId is formatted as a plain number.
        string strUrl = string.Format(
            "http://activation.example/activation/automatic/?productid={0}&unlockcode={1}&hdid={2}&majorbuild={3}",
            productId,
            Module1.PercentEncode(unlockCode),
            Module1.PercentEncode(hardwareId),
            Module1.PercentEncode(majorbuild));
        HttpWebRequest hwrq = (HttpWebRequest)HttpWebRequest.Create(strUrl);
        HttpWebResponse hwrp = (HttpWebResponse)hwrq.GetResponse();
        Stream st = hwrp.GetResponseStream();
        System.Text.Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
        StreamReader sr = new StreamReader(st, enc);
        // Lines are appended with no separator, so line breaks in the body are lost: a body of
        // "<a>" and "</a>" on two lines becomes "<a></a>".
        string buffer = sr.ReadLine();
        StringBuilder sbResult = new StringBuilder();
        if (buffer != null)
        {
            do
            {
                sbResult.Append(buffer);
                buffer = sr.ReadLine();
            } while (buffer != null);
        }
        sr.Close();
        hwrp.Close();

        return sbResult.ToString();
    }

    private void ParseResponse(string request)
    {
        XmlDocument xDoc = new XmlDocument();
        // With no resolver set, LoadXml does not fetch external entities or DTDs that the response
        // names.
        xDoc.XmlResolver = null;
        xDoc.LoadXml(request);
        XmlElement rootInfo = xDoc.DocumentElement;

        // A root with any other name leaves every field empty rather than throwing; malformed XML
        // still throws from LoadXml.
        if (rootInfo == null || rootInfo.Name != responseInfo)
        {
            return;
        }

        // Only direct children of the root are matched, by exact case-sensitive name; unknown
        // elements are skipped and a repeated element overwrites the earlier value.
        foreach (XmlNode child in rootInfo.ChildNodes)
        {
            if (child.Name == productId1)
            {
                productId = child.InnerText;

            }
            else if (child.Name == unlockCode1)
            {
                unlockCode = child.InnerText;

            }
            else if (child.Name == hardwareId1)
            {
                hardwareId = child.InnerText;

            }
            else if (child.Name == activationCode1)
            {
                activationCode = child.InnerText;

            }
            else if (child.Name == reasonCode1)
            {
                reasonCode = child.InnerText;

            }
            else if (child.Name == reason1)
            {
                reason = child.InnerText;

            }
            else if (child.Name == reactivation1)
            {
                reactivation = child.InnerText;
            }
            else if (child.Name == explanation1)
            {
                explanation = child.InnerText;
            }
            else if (child.Name == resolution1)
            {
                resolution = child.InnerText;
            }
        }
    }       
    /// <summary>
    /// Exceptions from the request or from XML parsing escape the constructor, so no object is
    /// produced on failure.
    /// </summary>
    public ActivationResponse(long productId,
        string unlockCode, string hardwareId, string majorbuild)
    {
        StringBuilder response =
            new StringBuilder(
            ReadUrl(productId, unlockCode, hardwareId, majorbuild));
        ParseResponse(response.ToString());
    }

    /// <summary>
    /// All start empty, so ToString and Response give empty text for any element that the response
    /// lacked.
    /// </summary>
    string productId = string.Empty;
    string unlockCode = string.Empty;
    string hardwareId = string.Empty;
    string activationCode = string.Empty;
    string reasonCode = string.Empty;
    string reason = string.Empty;
    string reactivation = string.Empty;
    string explanation = string.Empty;
    string resolution = string.Empty;
    /// <summary>
    /// Element names compared against each child's Name; the root itself must carry the
    /// responseInfo name.
    /// </summary>
    static string responseInfo = "ResponseInfo";
    static string productId1 = "ProductId";
    static string unlockCode1 = "UnlockCode";
    static string hardwareId1 = "HardwareId";
    static string activationCode1 = "ActivationCode";
    static string reasonCode1 = "ReasonCode";
    static string reason1 = "Reason";
    static string reactivation1 = "Reactivation";
    static string explanation1 = "Explanation";
    static string resolution1 = "Resolution";

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("productId = {0};", this.productId);
        builder.AppendFormat("unlockCode = {0};", this.unlockCode);
        builder.AppendFormat("hardwareId = {0};", this.hardwareId);
        // Only the activation code is bracketed, which makes surrounding whitespace visible;
        // explanation and resolution are not included.
        builder.AppendFormat("activationCode = [{0}];", this.activationCode);
        builder.AppendFormat("reasonCode = {0};", this.reasonCode);
        builder.AppendFormat("reason = {0};", this.reason);
        builder.AppendFormat("reactivation = {0};", this.reactivation);
        return builder.ToString();
    }

    /// <summary>
    /// Reads and writes the productId field parsed from the response.
    /// </summary>
    public string Response
    {
        set
        {
            productId = value;
        }
        get
        {
            return productId;
        }
    }

}
