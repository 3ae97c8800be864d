/// <summary>
/// A collection of variables necessary for establishing a secure connection to a web server. The following code:
///
/// new ServerSettings("@(Protocol)", "@(ServerName)", @(Port), "@(PathHelper)");
///
/// Results in the string "@(Protocol)://@(ServerName):@(Port)/@(PathHelper)"
/// </summary>
public class ServerSettings
{
    /// <summary>
    /// Constructs a ServerSettings object that contains all the variables necessary for establishing a secure connection
    /// to a web server. 
    /// </summary>
    /// <param name="protocol">The protocol such as https or http</param>
    /// <param name="name">The server name</param>
    /// <param name="port">The server port, such as 443</param>
    /// <param name="path">The name of the servlet, for example "logclient"</param>
    public ServerSettings(string protocol, string name, int port, string path)
    {
        _serverProtocol = protocol;
        _serverName = name;
        _serverPort = port;
        _serverPath = path;
        // Builds ServerURL from the four parts. Every setter repeats this, so the URL never lags a
        // changed field.
        SetServerAddress();
    }

    private string _serverProtocol;
    public string ServerProtocol
    {
        get
        {
            return _serverProtocol;
        }

        set
        {
            _serverProtocol = value;
            SetServerAddress();
        }
    }

    private string _serverName;
    public string ServerName
    {
        get
        {
            return _serverName;
        }

        set
        {
            _serverName = value;
            SetServerAddress();
        }
    }


    private int _serverPort;
    public int ServerPort
    {
        get
        {
            return _serverPort;
        }

        set
        {
            _serverPort = value;
            SetServerAddress();
        }
    }


    private string _serverPath;
    public string ServerPath
    {
        get
        {
            return _serverPath;
        }

        set
        {
            _serverPath = value;
            SetServerAddress();
        }
    }

    public string ServerURL { get; private set; }

    private void SetServerAddress()
    {
        ServerURL = string.Format("{0}://{1}:{2}/{3}", ServerProtocol, ServerName, ServerPort, ServerPath);
    }

    public bool isLocalTestServer
    {
        get
        {
            // The match is a case-sensitive substring test, so any name containing "localhost"
            // counts. A null name gives false.
            return _serverName != null && _serverName.Contains("localhost");
        }
    }
}
