namespace RalleVan.Models
{
    /// <summary>
    /// Marks the device models (MyDeviceModel, DeviceOldModel).
    /// </summary>
    public interface DeviceModelBase
    {
    }
}
