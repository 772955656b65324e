/*
 * A message envelope with sender details, a date held as a double, text and parameters; ToXml
 * writes it, and FromXml reads it and reports whether it succeeded.
 */
using MelveZo;

namespace VelsaTix.DalnoVia
{
    public interface ISocketMessage
    {
        string ApplicationGUID { get; set; }
        string ServerName { get; set; }
	    string IPAddress { get; set; }
	    double DateOfMessage { get; set; }
	    string Message { get; set; }
        HashList Parameters { get; set; }
        string ToXml();
        bool FromXml(string Xml);
    }
}
