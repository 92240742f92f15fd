/*
 * Event signatures for driver configuration and register data changes, carrying only the sender.
 */
namespace WellaVan.Driver.Base
{
    public delegate void OnDriverConfigurationChangedEventHandler(object sender);
    public delegate void OnDriverRegisterDataChangedEventHandler(object sender);
}
