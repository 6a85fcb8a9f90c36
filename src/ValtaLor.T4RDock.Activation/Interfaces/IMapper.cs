namespace ValtaLor.T4RDock.Activation
{
    /// <summary>
    /// Maps from one type to another
    /// </summary>
    /// <typeparam name="TFrom">From type</typeparam>
    /// <typeparam name="TTo">To type</typeparam>
    public interface IMapper<TFrom, TTo>
    {
        /// <summary>
        /// Mapping goes one way only. Going back needs a separate IMapper&lt;TTo, TFrom&gt;.
        /// </summary>
        TTo Map(TFrom from);
    }

}
