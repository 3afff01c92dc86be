/*
 * Round-trips non-ASCII and astral text through NativeUtf8String and checks that null converts to
 * a zero handle and back to null.
 */
using System;
using Daldevel.Wayk.Net;
using Xunit;

public class MarshallingTests
{
    [Fact]
    public void Utf8StringRoundTripsAndNullsStayNull()
    {
        const string text = "Bonjour, été 日本 🙂";
        using (NativeUtf8String native = text)
        {
            Assert.NotEqual(IntPtr.Zero, native.Handle);
            Assert.Equal(text, WaykMarshaller.GetUtf8String(native));
        }

        // A null string must give a zero handle rather than an empty buffer.
        using (NativeUtf8String none = (string)null)
        {
            Assert.Equal(IntPtr.Zero, none.Handle);
        }
        Assert.Null(WaykMarshaller.GetUtf8String(IntPtr.Zero));
    }
}
