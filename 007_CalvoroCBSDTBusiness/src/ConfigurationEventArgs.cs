namespace Calvoro.CB.SDT.Business;
/// <summary>
/// Event arguments for when the configuration content has has changed.
/// </summary>
public class ConfigurationEventArgs : System.EventArgs
{
  public Configuration Configuration { get; private set; }
  public ConfigurationDevice[] DevicesAdded { get; private set; }
  public ConfigurationDevice[] DevicesRemoved { get; private set; }

  public ConfigurationEventArgs(Configuration configuration, ConfigurationDevice[] devicesAdded, ConfigurationDevice[] devicesRemoved)
  {
    Configuration = configuration;

    DevicesAdded = devicesAdded;
    DevicesRemoved = devicesRemoved;
  }
}
