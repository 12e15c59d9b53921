/*
 * Bridges the native flickrEngine block to FlickrNet. Each function reads or writes the block's
 * pointer slots at the Engine…Offset byte positions and calls the FlickrNet.Flickr object kept
 * alive through a GCHandle in one slot. InitSession creates that handle and the other functions
 * read it, so it must run first. Where these functions call FlickrNet, they catch any exception,
 * pass its base message to SetException as a new native string, and return false, 0 or null.
 * Strings cross as null-terminated UTF-16, copied with String2wstr.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1 {
    /// <summary>
    /// Ends the WinINet browser session, which discards its session cookies.
    /// </summary>
    private const uint INTERNET_OPTION_END_BROWSER_SESSION = 42u;

    internal static unsafe flickrEngine* CurrentEngine;

    [DllImport("wininet.dll", EntryPoint = "InternetSetOptionW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InternetSetOption(void* internet, uint option, void* buffer, uint bufferLength);

    /// <summary>
    /// Takes ownership of message. With tracing on, it is swapped into the exception slot and the
    /// message it replaces is freed; otherwise it is freed at once. For example, if the slot holds
    /// A and the call passes B, the slot then holds B and A is freed. The swap is atomic, so two
    /// threads failing together each free a different old message.
    /// </summary>
    internal static unsafe void SetException(flickrEngine* engine, ushort* message) {
        CurrentEngine = engine;
        if (engine != null && *(int*)((byte*)engine + EngineExceptionTraceOffset) != 0) {
            message = (ushort*)Interlocked.Exchange(ref *(IntPtr*)((byte*)engine + EngineExceptionOffset), new IntPtr(message));
        }
        if (message != null) {
            DeleteArray(message);
        }
    }

    internal static unsafe void OpenExceptionTrace(flickrEngine* engine) {
        *(int*)((byte*)engine + EngineExceptionTraceOffset) = 1;
    }

    /// <summary>
    /// Clearing through SetException while the flag is still set frees the stored message and
    /// leaves the slot null; in the other order the message would stay allocated.
    /// </summary>
    internal static unsafe void CloseExceptionTrace(flickrEngine* engine) {
        SetException(engine, null);
        *(int*)((byte*)engine + EngineExceptionTraceOffset) = 0;
    }

    /// <summary>
    /// The text stays owned by the engine and is freed by the next SetException, so the caller only
    /// reads it.
    /// </summary>
    internal static unsafe ushort* GetException(flickrEngine* engine) {
        return *(ushort**)((byte*)engine + EngineExceptionOffset);
    }

    internal static unsafe bool InitSession(flickrEngine* engine, ushort* authToken) {
        bool result = true;
        try {
            void** handle = (void**)((byte*)engine + EngineFlickrHandleOffset);
            // The object is created once; later calls, a resume included, reuse the same Flickr
            // object.
            if (*handle == null) {
                *handle = GCHandle.ToIntPtr(GCHandle.Alloc(new FlickrNet.Flickr())).ToPointer();
            }
            if (authToken != null) {
                FlickrNet.Flickr flickr = GetFlickrFromHandle(*handle);
                FlickrNet.Auth auth = flickr.AuthCheckToken(new string((char*)authToken));
                // Setting ApiToken signs the calls that follow. The checked token and its user id
                // are also stored as native strings for later reads such as GetOwner.
                flickr.ApiToken = auth.Token;
                *(ushort**)((byte*)engine + EngineTokenOffset) = String2wstr(auth.Token);
                *(ushort**)((byte*)engine + EngineUserIdOffset) = String2wstr(auth.User.UserId);
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    internal static unsafe int CalcUrl(flickrEngine* engine, ushort* url) {
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            string frob = flickr.AuthGetFrob();
            // Frees the frob of an earlier signin before the new one is stored.
            DeleteMember(engine, EngineFrobOffset);
            *(ushort**)((byte*)engine + EngineFrobOffset) = String2wstr(frob);
            ushort* urlText = String2wstr(flickr.AuthCalcUrl(frob, FlickrNet.AuthLevel.Delete));
            // wcscpy copies without a length, so url must hold the whole URL and its terminator;
            // the host passes 2048 characters.
            wcscpy(url, urlText);
            DeleteArray(urlText);
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            return 0;
        }
        return 1;
    }

    internal static unsafe FKContact* GetOwner(flickrEngine* engine, bool bForce) {
        // With bForce the token is checked again and the cached user id is replaced; otherwise the
        // id stored at sign-in is used.
        if (bForce) {
            try {
                FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
                FlickrNet.Auth auth = flickr.AuthCheckToken(new string((char*)GetTokenPointer(engine)));
                DeleteMember(engine, EngineUserIdOffset);
                *(ushort**)((byte*)engine + EngineUserIdOffset) = String2wstr(auth.User.UserId);
            } catch (Exception ex) {
                OutputDebugException(ex);
                SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
                return null;
            }
        }
        return GetContact(engine, *(ushort**)((byte*)engine + EngineUserIdOffset));
    }

    internal static unsafe bool GetPhotoUploadTimeAndFavourite(flickrEngine* engine, long* timeUpload, bool* bIsFavourite, ushort* szPhotoID) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            // The upload time is returned as seconds since 1970-01-01 UTC, so an upload at
            // 1970-01-02 00:00 UTC gives 86400.
            FlickrNet.PhotoInfo info = flickr.PhotosGetInfo(new string((char*)szPhotoID));
            *timeUpload = (long)(info.DateUploaded.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            *bIsFavourite = info.IsFavorite;
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    internal static unsafe bool DeletePhoto(flickrEngine* engine, ushort* photoId) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            flickr.PhotosDelete(new string((char*)photoId));
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    internal static unsafe bool GetTags(flickrEngine* engine, ushort* photoId, ushort*** ppKeywordTags, int* count) {
        bool result = true;
        try {
            FlickrNet.Flickr flickr = GetFlickrFromHandle(*(void**)((byte*)engine + EngineFlickrHandleOffset));
            FlickrNet.PhotoInfo info = flickr.PhotosGetInfo(new string((char*)photoId));
            *count = info.Tags.Count;
            // With no tags, only the count is written and *ppKeywordTags is left as the caller set
            // it. Otherwise it gets one pointer per tag, each a native copy of that tag's Raw
            // text, and the caller frees every string and then the array.
            if (info.Tags.Count > 0) {
                *ppKeywordTags = (ushort**)NewArray((uint)(info.Tags.Count * IntPtr.Size));
                for (int i = 0; i < info.Tags.Count; i++) {
                    (*ppKeywordTags)[i] = String2wstr(info.Tags[i].Raw);
                }
            }
        } catch (Exception ex) {
            OutputDebugException(ex);
            SetException(CurrentEngine, String2wstr(ex.GetBaseException().Message));
            result = false;
        }
        return result;
    }

    internal static unsafe void ClearCookie() {
        // A null handle applies the option to the whole process.
        InternetSetOption(null, INTERNET_OPTION_END_BROWSER_SESSION, null, 0u);
    }
}
