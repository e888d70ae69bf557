/*
 * Declares shared wrapper types: a translation lookup that takes an identifier and parameters,
 * plus enums for hidden configuration areas, docking side, hotkey action, preview corner and
 * scaling.
 */
using System;
using pelvovo.RemoteMedia;
using myPBXwrap;
using System.Windows.Interop;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using CefSharp;

namespace myPBXwrap
{
    public interface ITranslation {
        String translateString(String identifier, params String[] parameters);
    }

    /// <summary>
    /// Each value is a distinct power of two, so several can be OR-ed into one mask and tested
    /// bitwise.
    /// </summary>
    public enum ConfigHide {
        ADMIN=1,
		RESERVED=2,
        OFFICE=4,
        VIDEO=8,
        EXTERNAL=16,
        TRACE=32,
        SOFTWAREPHONE=64
    }

    public enum DockingMode {
        DOCK_NONE=0,
        DOCK_LEFT=1,
        DOCK_RIGHT=2
    }

    public enum HotkeyAction {
        COPY=0,
        SHOW=1
    }

    internal enum PreviewPosition {
        NONE=0,
        TOP_LEFT=1,
        TOP_RIGHT=2,
        BOTTOM_RIGHT=3,
        BOTTOM_LEFT=4
    }

    internal enum ScaleMode {
        PRESERVE_WIDTH=0,
        PRESERVE_HEIGHT=1,
        PRESERVE_NONE=2
    }
}
