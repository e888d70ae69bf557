/*
 * Checks that an auth answer from a managed handler gets back to the native side of the video and
 * remote media websocket wrappers. Connect stores the auth callback in a private field before it
 * fails for lack of the native library. The test then calls that callback as the library would and
 * checks the strings written to the ref parameters.
 */
using System;
using System.Reflection;
using Xunit;

namespace myPBX.Tests
{
    /// <summary>
    /// The wrapper libraries, playing the native library's part: it calls the auth callback that
    /// Connect handed it (the library itself is absent here, so Connect throws after that).
    /// </summary>
    public class WrapperTests
    {
        static T Callback<T>(object wrapper, string field)
        {
            // Reads a private instance field by name through reflection; this throws if no field
            // has that name.
            return (T)wrapper.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
        }

        [Fact]
        public void AuthHandlersAnswerReachTheNativeSide()
        {
            // The handler fills slots 3 to 5, which map to the callback's ref parameters, and
            // builds the digest from slot 1, the nonce: "n1" gives "digest of n1".
            Func<object[], object> answer = a => { a[3] = "user"; a[4] = "0a1b2c3d"; a[5] = "digest of " + a[1]; return true; };

            var video = new pelvovo.RemoteVideo.VideoWebsocketWrapper();
            pelvovo.RemoteVideo.VideoWebsocketWrapper.GenericDelegate videoHandler = (t, o, d, a) => d == "AuthDelegate" ? answer(a) : null;
            // The native call fails, but the auth field has already been set by then.
            Assert.Throws<DllNotFoundException>(() => video.Connect("1", "video", "wss://phone.example.com/VIDEO/websocket", null, null, null,
                videoHandler, videoHandler, videoHandler, videoHandler, videoHandler, videoHandler));
            string username = "", cnonce = "", digest = "";
            Assert.True(Callback<pelvovo.RemoteVideo.VideoWebsocketDll.AuthDelegate>(video, "auth")("realm", "n1", "/VIDEO", ref username, ref cnonce, ref digest));
            Assert.Equal(new[] { "user", "0a1b2c3d", "digest of n1" }, new[] { username, cnonce, digest });

            var media = new pelvovo.RemoteMedia.RemoteMediaWebsocketWrapper();
            pelvovo.RemoteMedia.RemoteMediaWebsocketWrapper.GenericDelegate mediaHandler = (t, o, d, a) => d == "AuthDelegate" ? answer(a) : null;
            Assert.Throws<DllNotFoundException>(() => media.Connect("1", "collab", "wss://phone.example.com/COLLAB/websocket", null, null, null,
                mediaHandler, mediaHandler, mediaHandler, mediaHandler, mediaHandler, mediaHandler));
            username = cnonce = digest = "";
            Assert.True(Callback<pelvovo.RemoteMedia.RemoteMediaWebsocketDll.AuthDelegate>(media, "auth")("realm", "n2", "/COLLAB", ref username, ref cnonce, ref digest));
            Assert.Equal(new[] { "user", "0a1b2c3d", "digest of n2" }, new[] { username, cnonce, digest });
        }
    }
}
