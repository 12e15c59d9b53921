/*
 * Gives each test a fresh zeroed engine block with its exception trace open, and wraps the FK
 * calls the tests share. Strings go in through W and come back through S or Slot. Error reads the
 * message the trace kept. SignIn must run before any call that needs a signed-in session.
 */
using System;
using System.IO;
using Xunit;

// Module1 keeps the engine of the call in progress in one static (CurrentEngine): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// An engine of sizeof(flickrEngine), called as the host calls it, its blocks read at pointer slots.
public abstract unsafe class EngineTest : IDisposable {
    protected const string Owner = "35468159852@N01", Member = "61289823@N05";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own engine, freed in
    /// Dispose.
    /// </summary>
    private protected readonly flickrEngine* h = NewEngine();

    protected EngineTest() {
        Module1.FKOpenExceptionTrace(h);
        Assert.True(Module1.FKInitSession(h, null));
    }

    private protected static flickrEngine* NewEngine() {
        flickrEngine* engine = (flickrEngine*)Module1.@new((uint)sizeof(flickrEngine));
        Module1.memset(engine, 0, (uint)sizeof(flickrEngine));
        return engine;
    }

    public void Dispose() {
        Module1.FKCloseExceptionTrace(h);
        Module1.ReleaseSessionHandle(h);
        Module1.delete(h);
    }

    protected static ushort* W(string text) => Module1.String2wstr(text);

    protected static string S(ushort* text) => text == null ? null : new string((char*)text);

    /// <summary>
    /// Reads the pointer-sized field at index slot and converts the string it points to; slot 5 on
    /// a 64-bit process is byte 40.
    /// </summary>
    protected static string Slot(void* block, int slot) => S(*(ushort**)((byte*)block + slot * IntPtr.Size));

    protected string Error => S(Module1.FKGetException(h));

    protected string SignIn() {
        char* url = stackalloc char[512];
        // FKCalUrl must come first, because FKInitSessionAfterAuthorized alone fails with an
        // invalid frob.
        Assert.Equal(1, Module1.FKCalUrl(h, (ushort*)url));
        Assert.True(Module1.FKInitSessionAfterAuthorized(h));
        return new string(url);
    }

    // The smallest file the service takes: a PNG's signature and header, with the pixel size.
    protected static string Image(int width, int height, int padding = 0) {
        byte[] data = new byte[24 + padding];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(data, 0);
        for (int i = 0; i < 4; i++) {
            // Stores width and height big-endian in bytes 16 to 19 and 20 to 23; for width 640
            // (0x280), byte 18 gets 0x02 and byte 19 gets 0x80.
            data[19 - i] = (byte)(width >> 8 * i);
            data[23 - i] = (byte)(height >> 8 * i);
        }
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, data);
        return path;
    }

    protected string Upload(string path) {
        char* photoId = stackalloc char[64];
        // Error is read after the upload because arguments evaluate left to right, so a failed
        // assert shows the upload's message.
        Assert.True(Module1.FKUploadPhoto(h, W(path), W("title"), (ushort*)photoId), Error);
        return new string(photoId);
    }

    protected long UploadedBytes() {
        FKUploadLimit limit;
        Assert.True(Module1.FKGetUploadLimit(h, &limit), Error);
        // Bytes 24 to 31 of the limit hold the count that grows by each upload's file size.
        return *(long*)((byte*)&limit + 24);
    }

    protected bool IsFavourite(string photoId) {
        long time;
        bool favourite;
        Assert.True(Module1.FKGetPhotoUploadTimeAndFavourite(h, &time, &favourite, W(photoId)), Error);
        return favourite;
    }
}
