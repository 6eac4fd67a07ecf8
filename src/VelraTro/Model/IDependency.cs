namespace VelraTro.Model
{
    /// <summary>
    /// Marks a class that the container registers as a service.
    /// </summary>
    public interface IDependency
    {
    }
}
