/*
 * Callback types that return nothing and take no argument, one int or one bool.
 */
namespace QuateVia
{
    public delegate void DefaultDelegate();

    public delegate void IntDelegate(int value);

    public delegate void BoolDelegate(bool value);
}
