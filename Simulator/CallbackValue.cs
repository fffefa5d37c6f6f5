/*
 * Holds one mutable value of type T in its Argument property.
 */
namespace Simulator
{
    public sealed class CallbackValue<T>
    {
        public T Argument { get; set; }
    }
}
