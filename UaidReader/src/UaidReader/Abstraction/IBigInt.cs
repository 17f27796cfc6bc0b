/*
 * Big-integer abstraction with modular exponentiation and signed or unsigned byte export, created
 * by a provider from bytes with an optional sign.
 */
namespace UaidReader.Abstraction
{
    public interface IBigInt
    {
        IBigInt ModPow(IBigInt exponent, IBigInt m);

        byte[] ToByteArray();

        byte[] ToByteArrayUnsigned();
    }

    public interface IBigIntProvider
    {
        IBigInt CreateBigInt(byte[] buffer);
        IBigInt CreateBigInt(int sign, byte[] buffer);
    }
}
