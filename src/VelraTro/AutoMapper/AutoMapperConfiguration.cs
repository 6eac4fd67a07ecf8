using AutoMapper;

namespace VelraTro.AutoMapper
{
    /// <summary>
    /// A mapping profile whose maps are those that Configure creates.
    /// </summary>
    public abstract class AutoMapperConfiguration : Profile
    {
        /// <summary>
        /// Creates the maps of the subclass.
        /// </summary>
        protected AutoMapperConfiguration()
        {
            Configure();
        }

        /// <summary>
        /// Creates the maps of this profile.
        /// </summary>
        public abstract void Configure();
    }
}
