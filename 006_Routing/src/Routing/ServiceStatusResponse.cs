/*
 * Parses an XML reply string into read-only status fields, and all of the work is done in the
 * constructor. It rejects a reply with the wrong root element and throws with the error element's
 * text if one is present. Otherwise it reads the message and status, and reads the key and
 * optional vessel details only when the status is authorised.
 */
namespace Routing{using System;using System.Xml.Linq;/// <summary>
/// Status information parsed from a service reply.
/// </summary>
[System.Runtime.InteropServices.ComVisibleAttribute(false)]
public class ServiceStatusResponse{private string status;private string responseTime;private string statusMessage;private string aky;private string error;private string vesselName;
private string imoNumber;private string aenpPermits;private Nullable<System.DateTime>aenpLastUpdated;
/// <summary>
/// XElement.Parse throws on malformed XML, and a wrong root name throws a plain Exception.
/// </summary>
public ServiceStatusResponse(string messageIn){XElement m=XElement.Parse(messageIn);if(m.Name!=
(XName)ResourceStrings.GetString(37619)){throw new Exception(ResourceStrings.GetString(37656));}XElement e=m.Element((XName)ResourceStrings.GetString(4699));
// The status message and status elements are required: Element returns null when they are absent,
// and reading Value then throws NullReferenceException.
if(e!=null){Error=e.Value;throw new Exception(Error);}StatusMessage=m.Element((XName)ResourceStrings.GetString(37713)).Value;
// IsAuthorised reads Status, so Status has to be assigned before this test.
Status=m.Element((XName)ResourceStrings.GetString(37740)).Value;if(IsAuthorised){AKY=m.Element((XName)ResourceStrings.GetString(37753)).Value;
// A missing optional element leaves its property as an empty string rather than null.
XElement vesselElement=m.Element((XName)ResourceStrings.GetString(36612));
VesselName=vesselElement==null?string.Empty:vesselElement.Value;XElement imoElement=m.Element((XName)ResourceStrings.GetString(37780));
ImoNumber=imoElement==null?string.Empty:imoElement.Value;XElement permitsElement=m.Element((XName)ResourceStrings.GetString(37787));
// The ?. yields null when the permits element is missing, and the explicit conversion yields null
// when the attribute is missing. Text that is not a valid date throws FormatException.
AenpPermits=permitsElement==null?string.Empty:permitsElement.Value;AenpLastUpdated=
(Nullable<System.DateTime>)permitsElement?.
Attribute((XName)ResourceStrings.GetString(37810));}}
private string Status{get {return this.status;}set {this.status=value;}}
/// <summary>
/// Response time.
/// </summary>
public string ResponseTime{get {return this.responseTime;}private set {this.responseTime=value;}}public bool IsAuthorised{get{return this.Status==ResourceStrings.GetString(37524);}}

/// <summary>
/// Each flag is a plain string comparison, so a status that matches none of them leaves all three
/// false.
/// </summary>
public bool IsNotAuthorised{get{return this.Status==ResourceStrings.GetString(37565);}}

public bool IsInvalid{get{return this.Status==ResourceStrings.GetString(37594);}}

public string StatusMessage{get {return this.statusMessage;}private set {this.statusMessage=value;}}
/// <summary>
/// Key returned with an authorised status.
/// </summary>
public string AKY{get {return this.aky;}private set {this.aky=value;}}
/// <summary>
/// Error message, if any.
/// </summary>
public string Error{get {return this.error;}private set {this.error=value;}}
/// <summary>
/// Name of the authenticated vessel.
/// </summary>
public string VesselName{get {return this.vesselName;}private set {this.vesselName=value;}}
/// <summary>
/// IMO number of the authenticated vessel.
/// </summary>
public string ImoNumber{get {return this.imoNumber;}private set {this.imoNumber=value;}}
/// <summary>
/// Permits for the authenticated vessel.
/// </summary>
public string AenpPermits{get {return this.aenpPermits;}private set {this.aenpPermits=value;}}public Nullable<System.DateTime>AenpLastUpdated{get {return this.aenpLastUpdated;}set {this.aenpLastUpdated=value;}}}}
