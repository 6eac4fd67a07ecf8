using AutoMapper;

namespace VelraTro
{
    /// <summary>
    /// Converts objects with the mapping profiles of this assembly.
    /// </summary>
    public static class ConvertHelper
    {
        // Built once from every profile in this assembly
        private static readonly IMapper _mapper = new MapperConfiguration(
            cfg => cfg.AddMaps(typeof(ConvertHelper).Assembly)).CreateMapper();

        /// <summary>
        /// Maps the source onto a new T.
        /// </summary>
        public static T Convert<T>(object source) => _mapper.Map<T>(source);
    }
}
