// The host: does the native photo application's part. It allocates a flickrEngine, reads one
// command a line, calls the FK function that the command names, and prints what comes back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal static unsafe class Program {
    private const string Help = "commands: signin | authorized | resume TOKEN | owner [force] | contact USERID | limits"
        + " | upload FILE [TITLE] | cancel THREADID | album PHOTOID TITLE | addtoalbum ALBUMID PHOTOID | sizes PHOTOID"
        + " | thumb URL | uploaded PHOTOID | fav PHOTOID | unfav PHOTOID | comment PHOTOID TEXT | tag PHOTOID TAG..."
        + " | tags PHOTOID | person PHOTOID USERID X Y W H | people PHOTOID | delete PHOTOID | cookies | quit";

    /// <summary>
    /// The one engine block shared by the command loop and every upload thread; it is freed only
    /// after all uploads have been joined.
    /// </summary>
    private static flickrEngine* engine;
    /// <summary>
    /// Holds the native strings W makes for the current command. The loop frees them and empties
    /// the list after each command, even one that threw.
    /// </summary>
    private static readonly List<IntPtr> taken = new List<IntPtr>();

    // A string for the engine, freed once the command is done.
    private static ushort* W(string text) {
        ushort* copy = Module1.String2wstr(text);
        taken.Add(new IntPtr(copy));
        return copy;
    }

    /// <summary>
    /// Reads the engine's null-terminated UTF-16 text up to its first zero character; a null
    /// pointer prints as "(none)" instead of throwing.
    /// </summary>
    private static string S(ushort* text) => text == null ? "(none)" : new string((char*)text);

    /// <summary>
    /// Reads the pointer in slot number slot of a block of consecutive pointers: slot 5 is byte 40
    /// in a 64-bit process and byte 20 in a 32-bit one.
    /// </summary>
    private static ushort* Slot(void* block, int slot) => *(ushort**)((byte*)block + slot * IntPtr.Size);

    /// <summary>
    /// Hands ok back so a case can go on only when the call worked. Arguments are evaluated left to
    /// right, so the FK call has already filled its outputs by the time done is built from them.
    /// </summary>
    private static bool Report(bool ok, string done) {
        Console.WriteLine(ok ? done : "failed: " + S(Module1.FKGetException(engine)));
        return ok;
    }

    private static void Main() {
        // Zeroing leaves all 22 slots empty. InitSession, for one, creates the FlickrNet object
        // only while its handle slot is still null.
        engine = (flickrEngine*)Module1.@new((uint)sizeof(flickrEngine));
        Module1.memset(engine, 0, (uint)sizeof(flickrEngine));
        // With the trace off, SetException throws each message away, so the trace is opened first
        // to give Report some text to print.
        Module1.FKOpenExceptionTrace(engine);
        // A null token opens the session without signing in; signin followed by authorized, or
        // resume, does that later.
        Report(Module1.FKInitSession(engine, null), "engine ready; " + Help);
        List<Thread> uploads = new List<Thread>();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) {
                continue;
            }
            try {
                if (a[0] == "upload") {
                    // rest joins the words from the third on with single spaces: "upload a.jpg My
                    // trip" uploads a.jpg titled "My trip", and with no title the title is empty.
                    uploads.Add(Upload(a[1], string.Join(" ", a.Skip(2))));
                } else {
                    Run(a, string.Join(" ", a.Skip(2)));
                }
            } catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException) {
                Console.WriteLine(Help);
            }
            foreach (IntPtr text in taken) {
                Module1.DeleteArray(text.ToPointer());
            }
            taken.Clear();
        }
        // Each worker still uses the engine, so all uploads are waited for before it is torn down.
        uploads.ForEach(upload => upload.Join());
        Module1.FKCloseExceptionTrace(engine);
        Module1.ReleaseSessionHandle(engine);
        Module1.delete(engine);
    }

    // Each upload runs on a worker thread, as the application's do, so that it can be cancelled.
    private static Thread Upload(string file, string title) {
        Thread worker = new Thread(() => {
            // This thread id is the number the cancel command takes.
            Console.WriteLine("upload of " + file + " started on thread " + Module1.GetCurrentThreadId());
            // These strings are not made with W. The loop frees W's strings once the command
            // returns, while this upload is still running, so the worker frees these itself.
            ushort* path = Module1.String2wstr(file), titleText = Module1.String2wstr(title);
            char* photoId = stackalloc char[64];
            Report(Module1.FKUploadPhoto(engine, path, titleText, (ushort*)photoId), "uploaded " + file + ": photo id " + new string(photoId));
            Module1.DeleteArray(path);
            Module1.DeleteArray(titleText);
        });
        worker.Start();
        return worker;
    }

    private static void Run(string[] a, string rest) {
        // Stack buffers for the URLs that signin and sizes have the engine write. Every string is
        // built from them before Run returns.
        char* url = stackalloc char[2048], thumbUrl = stackalloc char[2048], largeThumbUrl = stackalloc char[2048];
        switch (a[0]) {
            case "signin":
                Report(Module1.FKCalUrl(engine, (ushort*)url) == 1, "open this page, allow access, then type 'authorized': " + new string(url));
                break;
            case "authorized":
                if (Report(Module1.FKInitSessionAfterAuthorized(engine), "signed in")) {
                    Console.WriteLine("token " + S(Module1.FKToken(engine)));
                }
                break;
            case "resume":
                if (Report(Module1.FKInitSession(engine, W(a[1])), "signed in")) {
                    Console.WriteLine("token " + S(Module1.FKToken(engine)));
                }
                break;
            case "owner":
            case "contact":
                // Only the exact word force after owner sets the flag; contact needs a user id.
                FKContact* contact = a[0] == "owner" ? Module1.FKGetOwner(engine, a.Length > 1 && a[1] == "force") : Module1.FKGetContact(engine, W(a[1]));
                Report(contact != null, contact == null ? null : string.Format("user id {0}, user name {1}, location {2}, buddy icon {3}",
                    S(Slot(contact, 0)), S(Slot(contact, 1)), S(Slot(contact, 5)), S(Slot(contact, 2))));
                Module1.FKReleaseContact(contact);
                break;
            case "limits":
                FKUploadLimit limit;
                // The limit block is read as 8-byte fields by byte offset: 16 is the bandwidth
                // limit, 24 used, 32 largest file, 40 videos uploaded, 48 videos left and 56 the
                // pro flag. The fields at 0 and 8 are not shown.
                byte* l = (byte*)&limit;
                Report(Module1.FKGetUploadLimit(engine, &limit), string.Format("bandwidth {0} of {1} bytes used, files up to {2} bytes, videos {3} uploaded and {4} left, pro: {5}",
                    *(long*)(l + 24), *(long*)(l + 16), *(long*)(l + 32), *(long*)(l + 40), *(long*)(l + 48), *(bool*)(l + 56)));
                break;
            case "cancel":
                // The id is parsed as unsigned and then cast, so an id above int.MaxValue becomes
                // a negative int rather than failing.
                Module1.FKCancelRequest(engine, (int)uint.Parse(a[1]));
                Console.WriteLine("cancel sent to thread " + a[1]);
                break;
            case "album":
                // The title comes first, then the primary photo: "album 42 Summer trip" makes
                // "Summer trip" starting with photo 42. Slots 0 and 4 of the result hold its id
                // and URL.
                flickrAlbum* album = Module1.FKCreateAlbum(engine, W(rest), W(a[1]));
                Report(album != null, album == null ? null : "album " + S(Slot(album, 0)) + " at " + S(Slot(album, 4)));
                Module1.FKReleaseAlbum(album);
                break;
            case "addtoalbum":
                Report(Module1.FKAddPhotoToAlbum(engine, W(a[1]), W(a[2])), "added to the album");
                break;
            case "sizes":
                int width, height;
                Report(Module1.FKGetPhotoSizeAndURL(engine, &width, &height, (ushort*)thumbUrl, (ushort*)largeThumbUrl, (ushort*)url, W(a[1])),
                    string.Format("{0} x {1}\n  thumbnail {2}\n  large thumbnail {3}\n  photo {4}", width, height, new string(thumbUrl), new string(largeThumbUrl), new string(url)));
                break;
            case "thumb":
                int size;
                byte* thumbnail = Module1.FKDownloadThumbnail(engine, W(a[1]), &size);
                Report(thumbnail != null, "thumbnail: " + size + " bytes");
                Module1.FKReleaseThumbnail(thumbnail);
                break;
            case "uploaded":
                long time;
                bool favourite;
                // time counts seconds since 1970-01-01 UTC, so 86400 prints as 1970-01-02
                // 00:00:00Z.
                Report(Module1.FKGetPhotoUploadTimeAndFavourite(engine, &time, &favourite, W(a[1])),
                    string.Format("uploaded {0:u}, favourite: {1}", DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime, favourite));
                break;
            case "fav":
                Report(Module1.FKAddPhotoToFavorite(engine, W(a[1])), "added to favourites");
                break;
            case "unfav":
                Report(Module1.FKRemovePhotoFromFav(engine, W(a[1])), "removed from favourites");
                break;
            case "comment":
                Report(Module1.FKAddCommentToPhoto(engine, W(a[1]), W(rest)), "comment added");
                break;
            case "tag":
                // One pointer per tag word, so "tag 42 sun sea" gives two. The array is on the
                // stack and each string is in taken, so nothing here is freed by hand.
                ushort** tags = stackalloc ushort*[a.Length - 2];
                for (int i = 2; i < a.Length; i++) {
                    tags[i - 2] = W(a[i]);
                }
                Report(Module1.FKAddTags(engine, W(a[1]), tags, a.Length - 2), "tags added");
                break;
            case "tags":
                ushort** keywords = null;
                int count = 0;
                // On success the engine has handed over each keyword string and the array holding
                // them, so both are freed here.
                if (!Report(Module1.FKTags(engine, W(a[1]), &keywords, &count), count + " tags:")) {
                    break;
                }
                for (int i = 0; i < count; i++) {
                    Console.WriteLine("  " + S(keywords[i]));
                    Module1.DeleteArray(keywords[i]);
                }
                Module1.DeleteArray(keywords);
                break;
            case "person":
                Report(Module1.FKAddPeopleTag(engine, W(a[1]), W(a[2]), int.Parse(a[3]), int.Parse(a[4]), int.Parse(a[5]), int.Parse(a[6])), "person tagged");
                break;
            case "people":
                flickrPeopleTag* people = null;
                int n = 0;
                if (!Report(Module1.FKPeopleTags(engine, W(a[1]), &people, &n), n + " people:")) {
                    break;
                }
                for (int i = 0; i < n; i++) {
                    // Each record is 24 bytes of numbers, then a name pointer: float x at 0, y at
                    // 4, ints photo width at 8 and height at 12, tag width at 16 and height at 20,
                    // and the name at 24. Records are therefore 32 bytes apart in a 64-bit
                    // process.
                    byte* tag = (byte*)people + i * (24 + IntPtr.Size);
                    Console.WriteLine("  {0} at ({1}, {2}) size {3} x {4} on a {5} x {6} photo", S(*(ushort**)(tag + 24)),
                        *(float*)tag, *(float*)(tag + 4), *(int*)(tag + 16), *(int*)(tag + 20), *(int*)(tag + 8), *(int*)(tag + 12));
                    Module1.DeleteArray(*(ushort**)(tag + 24));
                }
                Module1.DeleteArray(people);
                break;
            case "delete":
                Report(Module1.FKDeletePhoto(engine, W(a[1])), "deleted");
                break;
            case "cookies":
                Module1.FKClearCookie();
                Console.WriteLine("browser cookies cleared");
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }
}
