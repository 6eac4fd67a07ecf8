namespace VelraTro.Model
{
    /// <summary>
    /// Marks a message that a device sends.
    /// </summary>
    public interface IResponse
    {
    }
}
