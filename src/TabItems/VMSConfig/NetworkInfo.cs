/*
 * Holds one network adapter's settings as bindable properties: name, DHCP flag, IP, subnet,
 * gateway, DNS mode and two DNS servers. Each setter stores its value and then raises
 * PropertyChanged with the property's name, so bound views refresh.
 */
namespace VMS.TabItems.VMSConfig
{
    using System.ComponentModel;  	

    public class NetworkInfo : INotifyPropertyChanged
{
    private string _Name;

    public string Name
    {
        get { return _Name; }
        // The event is raised on every assignment, even when the value is unchanged. The string
        // passed must match the property name for bindings to pick it up.
        set
        {
            _Name = value;
            OnPropertyChanged("Name");
        }
    }

    private bool _EnableDHCP;
    public bool EnableDHCP
    {
        get { return _EnableDHCP; }
        set
        {
            _EnableDHCP = value;
            OnPropertyChanged("EnableDHCP");
        }
    }

    private string _IP;
    public string IP
    {
        get { return _IP; }
        set
        {
            _IP = value;
            OnPropertyChanged("IP");
        }
    }

    private string _Subnet;
    public string Subnet
    {
        get { return _Subnet; }
        set
        {
            _Subnet = value;
            OnPropertyChanged("Subnet");
        }
    }

    private string _Gateway;
    public string Gateway
    {
        get { return _Gateway; }
        set
        {
            _Gateway = value;
            OnPropertyChanged("Gateway");
        }
    }

    private bool _EnableAutoDNS;
    public bool EnableAutoDNS
    {
        get { return _EnableAutoDNS; }
        set
        {
            _EnableAutoDNS = value;
            OnPropertyChanged("EnableAutoDNS");
        }
    }

    private string _MainDNS;
    public string MainDNS
    {
        get { return _MainDNS; }
        set
        {
            _MainDNS = value;
            OnPropertyChanged("MainDNS");
        }
    }

    private string _SecondDNS;
    public string SecondDNS
    {
        get { return _SecondDNS; }
        set
        {
            _SecondDNS = value;
            OnPropertyChanged("SecondDNS");
        }
    } 

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        // Copying the handler to a local first means a subscriber removed after the null check
        // cannot make the call hit null.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
		
}
}
