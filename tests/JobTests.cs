/*
 * Runs each engine job against the service: sign-in, profiles, upload limits, uploads and
 * cancelling, albums, sizes, thumbnails, favourites, comments, tags, deletion and the exception
 * trace. Most tests call SignIn first and upload a fresh PNG from Image. They then check what the
 * job returns or writes into caller buffers and blocks.
 */
using System;
using System.Threading;
using Xunit;

// Each job of the engine through its FK functions.
public unsafe class JobTests : EngineTest {
    [Fact]
    public void BrowserSignIn() {
        Assert.True(Module1.FKToken(h) == null);
        string url = SignIn();
        Assert.Contains("perms=delete", url);
        Assert.StartsWith("7215", S(Module1.FKToken(h)));
    }

    [Fact]
    public void ResumeWithSavedToken() {
        SignIn();
        flickrEngine* other = NewEngine();
        // The first engine's saved token is enough to open a second session without the browser
        // step.
        Assert.True(Module1.FKInitSession(other, Module1.FKToken(h)));
        Assert.Equal(S(Module1.FKToken(h)), S(Module1.FKToken(other)));
        FKContact* owner = Module1.FKGetOwner(other, false);
        Assert.Equal(Owner, Slot(owner, 0));
        Module1.FKReleaseContact(owner);
        // Dispose covers only h, so the second engine is released and freed here.
        Module1.ReleaseSessionHandle(other);
        Module1.delete(other);
    }

    [Fact]
    public void OwnerProfile() {
        SignIn();
        FKContact* owner = Module1.FKGetOwner(h, true);
        Assert.Equal(new[] { Owner, "marta.lens", "https://farm8.staticflickr.com/7372/buddyicons/" + Owner + ".jpg", "Lisbon, Portugal" },
            new[] { Slot(owner, 0), Slot(owner, 1), Slot(owner, 2), Slot(owner, 5) });
        Module1.FKReleaseContact(owner);
    }

    [Fact]
    public void MemberProfileWithDefaultIcon() {
        // Works without SignIn.
        FKContact* contact = Module1.FKGetContact(h, W("48600090482@N01"));
        Assert.Equal(new[] { "okapi_jo", "https://www.flickr.com/images/buddyicon.gif", "Nairobi, Kenya" },
            new[] { Slot(contact, 1), Slot(contact, 2), Slot(contact, 5) });
        Module1.FKReleaseContact(contact);
    }

    [Fact]
    public void UploadLimitsCountTheMonthsUploads() {
        SignIn();
        long before = UploadedBytes();
        Upload(Image(10, 10, 1000));
        // Image(10, 10, 1000) writes 24 + 1000 bytes, so the count grows by exactly 1024.
        Assert.Equal(before + 1024, UploadedBytes());
    }

    [Fact]
    public void UploadPhotoGivesItsId() {
        SignIn();
        Assert.Matches("^[0-9]+$", Upload(Image(640, 480)));
    }

    [Fact]
    public void CancelStopsAnUploadInFlight() {
        SignIn();
        long before = UploadedBytes();
        // 256 << 10 is 262144 bytes of padding, making a 262168-byte file, far larger than the
        // other uploads.
        string path = Image(800, 600, 256 << 10);
        uint threadId = 0;
        bool uploaded = true;
        string error = null;
        Thread worker = new Thread(() => {
            threadId = Module1.GetCurrentThreadId();
            char* photoId = stackalloc char[64];
            uploaded = Module1.FKUploadPhoto(h, W(path), W("title"), (ushort*)photoId);
            error = Error;
        });
        worker.Start();
        // Cancels every 10 ms until the worker ends. threadId is 0 until the worker stores it, so
        // the loop keeps calling FKCancelRequest until a call names the worker's thread.
        while (!worker.Join(10)) {
            Module1.FKCancelRequest(h, (int)threadId);
        }
        Assert.False(uploaded);
        Assert.Equal("The request was aborted: The request was canceled.", error);
        // An aborted upload adds nothing to the month's count.
        Assert.Equal(before, UploadedBytes());
    }

    [Fact]
    public void AlbumWithPrimaryPhoto() {
        SignIn();
        string photoId = Upload(Image(640, 480));
        flickrAlbum* album = Module1.FKCreateAlbum(h, W("Summer"), W(photoId));
        Assert.EndsWith("/sets/" + Slot(album, 0) + "/", Slot(album, 4));
        // FKCreateAlbum already put the primary photo in the album, so adding it again fails.
        Assert.False(Module1.FKAddPhotoToAlbum(h, W(Slot(album, 0)), W(photoId)));
        Assert.Equal("Photo already in set", Error);
        Module1.FKReleaseAlbum(album);
    }

    [Fact]
    public void AddPhotoToAlbum() {
        SignIn();
        flickrAlbum* album = Module1.FKCreateAlbum(h, W("Summer"), W(Upload(Image(640, 480))));
        Assert.True(Module1.FKAddPhotoToAlbum(h, W(Slot(album, 0)), W(Upload(Image(640, 480)))), Error);
        Module1.FKReleaseAlbum(album);
    }

    [Fact]
    public void PhotoSizesAndUrls() {
        SignIn();
        int width, height;
        char* thumb = stackalloc char[512], largeThumb = stackalloc char[512], url = stackalloc char[512];
        Assert.True(Module1.FKGetPhotoSizeAndURL(h, &width, &height, (ushort*)thumb, (ushort*)largeThumb, (ushort*)url, W(Upload(Image(1600, 1200)))));
        // A 1600 by 1200 upload reports 1024 by 768, both sides scaled by 0.64.
        Assert.Equal((1024, 768), (width, height));
        Assert.StartsWith("file:///", new string(thumb));
        Assert.Equal(new string(url), new string(largeThumb));
    }

    [Fact]
    public void DownloadThumbnailGivesEveryByte() {
        int size;
        // A local file URI of a 24-byte Image is read back whole, starting with the signature byte
        // 0x89.
        byte* thumbnail = Module1.FKDownloadThumbnail(h, W(new Uri(Image(50, 50)).AbsoluteUri), &size);
        Assert.Equal(24, size);
        Assert.Equal(0x89, thumbnail[0]);
        Module1.FKReleaseThumbnail(thumbnail);
    }

    [Fact]
    public void UploadTimeAndFavourite() {
        SignIn();
        long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string photoId = Upload(Image(640, 480));
        long time;
        // Starts true so the assert shows the call writes false for a new upload.
        bool favourite = true;
        Assert.True(Module1.FKGetPhotoUploadTimeAndFavourite(h, &time, &favourite, W(photoId)));
        // time is in Unix seconds and must fall between the moments just before and just after the
        // upload.
        Assert.InRange(time, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        Assert.False(favourite);
    }

    [Fact]
    public void Favourites() {
        SignIn();
        string photoId = Upload(Image(640, 480));
        Assert.True(Module1.FKAddPhotoToFavorite(h, W(photoId)));
        Assert.True(IsFavourite(photoId));
        Assert.True(Module1.FKRemovePhotoFromFav(h, W(photoId)));
        Assert.False(IsFavourite(photoId));
        // Removing a photo that is no longer a favourite returns false.
        Assert.False(Module1.FKRemovePhotoFromFav(h, W(photoId)));
    }

    [Fact]
    public void CommentOnPhoto() {
        SignIn();
        Assert.True(Module1.FKAddCommentToPhoto(h, W(Upload(Image(640, 480))), W("Lovely light")), Error);
    }

    [Fact]
    public void KeywordTagsKeepRawTextWithoutRepeats() {
        SignIn();
        string photoId = Upload(Image(640, 480));
        ushort** tags = stackalloc ushort*[3];
        tags[0] = W("sea");
        tags[1] = W("old town");
        tags[2] = W("Sea");
        Assert.True(Module1.FKAddTags(h, W(photoId), tags, 3), Error);
        ushort** keywords;
        int count;
        Assert.True(Module1.FKTags(h, W(photoId), &keywords, &count));
        // "Sea" differs from "sea" only in case, so only two keywords stay, keeping the first
        // spelling and the inner space.
        Assert.Equal(new[] { "sea", "old town" }, new[] { S(keywords[0]), S(keywords[count - 1]) });
        Assert.Equal(2, count);
    }

    [Fact]
    public void PeopleTags() {
        SignIn();
        string photoId = Upload(Image(1600, 1200));
        Assert.True(Module1.FKAddPeopleTag(h, W(photoId), W(Owner), 1, 2, 3, 4), Error);
        Assert.True(Module1.FKAddPeopleTag(h, W(photoId), W(Member), 10, 20, 300, 400), Error);
        flickrPeopleTag* people;
        int count;
        Assert.True(Module1.FKPeopleTags(h, W(photoId), &people, &count));
        Assert.Equal(2, count);
        // Each record spans 24 + IntPtr.Size bytes: six 4-byte values, then a name pointer. This
        // offset is therefore the second tag, whose values match the second FKAddPeopleTag call
        // plus the photo's 1600 by 1200 size.
        byte* tag = (byte*)people + 24 + IntPtr.Size;
        Assert.Equal((10f, 20f, 1600, 1200, 300, 400), (*(float*)tag, *(float*)(tag + 4), *(int*)(tag + 8), *(int*)(tag + 12), *(int*)(tag + 16), *(int*)(tag + 20)));
        // The name pointer at byte 24 of the record gives the tagged member's display name.
        Assert.Equal("hiro.k", S(*(ushort**)(tag + 24)));
    }

    [Fact]
    public void DeletePhoto() {
        SignIn();
        string photoId = Upload(Image(640, 480));
        Assert.True(Module1.FKDeletePhoto(h, W(photoId)), Error);
        // A second delete fails with the same message as any unknown photo.
        Assert.False(Module1.FKDeletePhoto(h, W(photoId)));
        Assert.Equal("Photo not found", Error);
    }

    [Fact]
    public void ExceptionTraceKeepsTheLastFailureWhileOpen() {
        long time;
        bool favourite;
        Assert.False(Module1.FKGetPhotoUploadTimeAndFavourite(h, &time, &favourite, W("42")));
        Assert.Equal("Photo not found", Error);
        FKContact* contact = Module1.FKGetContact(h, W(Member));
        // A successful call clears the message the earlier failure left.
        Assert.Null(Error);
        Module1.FKReleaseContact(contact);
        Module1.FKCloseExceptionTrace(h);
        Assert.False(Module1.FKGetPhotoUploadTimeAndFavourite(h, &time, &favourite, W("42")));
        // After FKCloseExceptionTrace, failures still return false but record no message.
        Assert.Null(Error);
    }

    [Fact]
    public void ClearCookieEndsTheBrowserSession() {
        // Passes when the call returns without throwing.
        Module1.FKClearCookie();
    }
}
