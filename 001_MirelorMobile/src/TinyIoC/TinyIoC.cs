#if !USE_OBJECT_FACTORY
using System.Linq.Expressions;
#endif
namespace TinyIoC
{
    #region Public API

    #region Public Enumerations

    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Attempt unnamed resolution of type if name key is not found
        /// </summary>
        AttemptUnnamedResolution,

        /// <summary>
        /// Fail resolution if type/name key is not found
        /// </summary>
        Fail
    }

    /// <summary>
    /// Duplicate registration action
    /// </summary>
    public enum DuplicateImplementationActions
    {
        RegisterSingle,

        RegisterMultiple,

        Fail,
    }

    /// <summary>
    /// Methods of resolving a type
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to "new" up the unregistered type
        /// </summary>
        AttemptResolve,

        Fail,

        GenericsOnly
    }

    #endregion
    #endregion
}
