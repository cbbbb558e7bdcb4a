namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    ///   Enumeration for the different stages of an object build process.
    /// </summary>
    public enum BuilderStage
    {
        /// <summary>
        ///   Pre-Creation stage. Includes state setup as the result 
        ///   of method calls or previously executed build plans.
        /// </summary>
        PreCreation = 0,

        /// <summary>
        ///   Creation stage. Includes executing steps necessary to create an 
        ///   instance of the object.
        /// </summary>
        Creation = 1,

        /// <summary>
        ///   Initialization stage. Includes operations that can be performed
        ///   on an already built/created instance.
        /// </summary>
        Initialization = 2,

        /// <summary>
        ///   Post-Initialization stage. This stage is usefull for things like
        ///   setting up proxies or providing final helper methods.
        /// </summary>
        PostInitialization = 3
    }
}
