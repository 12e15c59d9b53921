/*
 * Checks that sign-in, upload, album and tag calls return failure and leave the expected message
 * in Error, in the order each call is made.
 */
using System.IO;
using Xunit;

// The error paths that the jobs rest on: each call fails with the service's message.
public unsafe class ErrorTests : EngineTest {
    [Fact]
    public void SignInFailures() {
        // No sign-in URL was fetched first, so there is nothing to authorize.
        Assert.False(Module1.FKInitSessionAfterAuthorized(h));
        Assert.Equal("Invalid frob", Error);
        Assert.False(Module1.FKInitSession(h, W("7215-forged")));
        Assert.Equal("Invalid auth token", Error);
        Assert.True(Module1.FKToken(h) == null);
    }

    [Fact]
    public void UploadFailures() {
        char* photoId = stackalloc char[64];
        Assert.False(Module1.FKUploadPhoto(h, W(Image(640, 480)), W("title"), (ushort*)photoId));
        Assert.Equal("User not logged in / Insufficient permissions", Error);
        SignIn();
        string text = Path.GetTempFileName();
        File.WriteAllText(text, "not a picture");
        Assert.False(Module1.FKUploadPhoto(h, W(text), W("title"), (ushort*)photoId));
        Assert.Equal("Filetype was not recognised", Error);
        // A missing path fails with a file-system message rather than one from the service.
        Assert.False(Module1.FKUploadPhoto(h, W(text + ".missing"), W("title"), (ushort*)photoId));
        Assert.Contains("Could not find file", Error);
    }

    [Fact]
    public void AlbumAndTagsRefused() {
        SignIn();
        Assert.True(Module1.FKCreateAlbum(h, W("Empty"), W("42")) == null);
        Assert.Equal("Photo not found", Error);
        ushort** tags = stackalloc ushort*[1];
        // With zero tags the call returns false yet records no message.
        Assert.False(Module1.FKAddTags(h, W("42"), tags, 0));
        Assert.Null(Error);
    }
}
