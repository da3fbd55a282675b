/*
 * Turns requests for key presses, taps, swipes and text into Android input command lines, and
 * writes each one as a single line to an IShell so the shell on the device injects the event. Each
 * overload that builds a command first rejects a null shell and any other invalid argument. It
 * then writes only while the shell has not exited, and otherwise returns without doing anything.
 * The source-less swipe, tap and text overloads forward to their sourced twins with
 * InputSource.Touchscreen, while the source-less key-event overloads write their own line with no
 * source token. SendMappedKeyEvent translates a desktop key code in two steps: the Forms or WPF
 * table in KeyMaps gives an AKey, and then a per-language overlay of MKey entries decides whether
 * to type shift or alt text or to send a possibly replaced key. Every synchronous method has an
 * async twin that builds the same line and awaits WriteLineAsync, and KeyEvent is an immutable
 * pair of a key and a long-press flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;

namespace AndroidCtrl.ADB.Device.Input
{
    #region Extension methods

    /// <summary>
    ///     Extends the <see cref="IShell" /> to sends common events to the device.
    /// </summary>
    /// <remarks>
    ///     The default input source is <see cref="InputSource.Keyboard" />.
    /// </remarks>
    /// <seealso cref="IShell" />
    /// <see href="https://developer.android.com/reference/android/view/KeyEvent">
    ///     Android Keycode documentation</see>
    /// <see href="https://developer.android.com/reference/android/view/InputDevice#SOURCE_DPAD">Android Input Sources documentation</see>
    public static class InputExtensions
    {
        #region Public methods

        /// <summary>
        ///     Sends a key event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="key">The key's code.</param>
        /// <param name="longPress">Indicates whether this is a long press.</param>
        /// <remarks>Use this method to send multimedia key events.</remarks>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="key" /> is not a
        ///     valid <see cref="AKey" /> value.
        /// </exception>
        public static void SendKeyEvent(this IShell shell, AKey key, bool longPress = false)
        {
            // An extension method can be invoked on a null reference without any error at the call
            // site, so the receiver must be checked explicitly here. This check turns a null shell
            // into an argument exception that names the shell parameter before any command text is
            // built.
            if (shell == null)
            {
                // ExFactory returns an exception object built from the parameter name and the
                // expected type, and this line throws it. The throw therefore originates in this
                // method, and the caller sees it synchronously because this overload is not async.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // When the shell process has already exited, nothing is written and the method returns
            // normally. A caller cannot learn from this method whether the event reached the
            // device; the check only keeps lines from being written to a finished shell.
            if (!shell.HasExited)
            {
                // Builds a line such as input keyevent 66, or input keyevent --longpress 66 when
                // longPress is true. The flag text carries its own trailing space, so the number
                // stays separated in both forms. The key is cast to int, so the device receives
                // the numeric value of the AKey member. No source token is written on this
                // overload. FormattableString.Invariant keeps the number free of culture-specific
                // formatting, so the line is the same on every host culture.
                shell.WriteLine(FormattableString.Invariant($"input keyevent {(longPress ? "--longpress " : string.Empty)}{(int)key}"));
            }
        }

        /// <summary>
        ///     Sends a key event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="key">The key's code.</param>
        /// <param name="longPress">Indicates whether this is a long press.</param>
        /// <remarks>Use this method to send multimedia key events.</remarks>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="key" /> is not a
        ///     valid <see cref="AKey" /> value.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        public static void SendKeyEvent(this IShell shell, InputSource source, AKey key, bool longPress = false)
        {
            // Same null-receiver rule as the source-less overload. The check runs before the
            // source value is touched, so a null shell is reported even when the source is also
            // invalid.
            if (shell == null)
            {
                // Throws the factory-built argument exception for the shell parameter. Nothing has
                // been written at this point, so the device state is unchanged.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // An exited shell makes this a silent no-op; in that case the source value is never
            // converted to text, so an invalid source raises nothing here.
            if (!shell.HasExited)
            {
                // The source token from GetEnumString sits between input and keyevent, giving for
                // example input {token} keyevent --longpress 66. Apart from that token, the layout
                // matches the source-less overload, including the space carried by the long-press
                // flag. The conversion of the source to text happens only here, after the
                // HasExited check.
                shell.WriteLine(FormattableString.Invariant($"input {source.GetEnumString()} keyevent {(longPress ? "--longpress " : string.Empty)}{(int)key}"));
            }
        }

        /// <summary>
        ///     Sends a key event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="key">The key's code.</param>
        /// <param name="longPress">Indicates whether this is a long press.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <remarks>Use this method to send multimedia key events.</remarks>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="key" /> is not a
        ///     valid <see cref="AKey" /> value.
        /// </exception>
        public static async Task SendKeyEventAsync(this IShell shell, AKey key, bool longPress = false)
        {
            // Because this method is async, a null shell does not throw at the call itself. The
            // exception is stored in the returned task and surfaces only when the task is awaited
            // or its exception is observed, so callers that ignore the task never see it.
            if (shell == null)
            {
                // Becomes a faulted task rather than a synchronous throw, due to the async state
                // machine wrapping the method body.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // The exit check happens before the await, so a shell that exits while the write is in
            // progress is not detected here.
            if (!shell.HasExited)
            {
                // Builds the same text as the synchronous source-less overload and awaits the
                // shell's asynchronous write. ConfigureAwait(false) lets the method resume on any
                // thread instead of the caller's synchronization context; nothing after the await
                // needs that context, because the method ends there.
                await shell.WriteLineAsync(FormattableString.Invariant($"input keyevent {(longPress ? "--longpress " : string.Empty)}{(int)key}")).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Sends a key event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="key">The key's code.</param>
        /// <param name="longPress">Indicates whether this is a long press.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <remarks>Use this method to send multimedia key events.</remarks>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="key" /> is not a
        ///     valid <see cref="AKey" /> value.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        public static async Task SendKeyEventAsync(this IShell shell, InputSource source, AKey key, bool longPress = false)
        {
            // As in the other async overloads, a null shell produces a faulted task instead of an
            // immediate throw.
            if (shell == null)
            {
                // The exception is captured in the returned task; no command text has been built
                // yet.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // If the shell has exited, the returned task completes successfully without writing
            // anything, so success of the task does not mean an event was sent.
            if (!shell.HasExited)
            {
                // Produces input {token} keyevent followed by the optional --longpress flag and
                // the numeric key, then awaits the write without capturing the synchronization
                // context. The task completes when WriteLineAsync completes.
                await shell.WriteLineAsync(FormattableString.Invariant($"input {source.GetEnumString()} keyevent {(longPress ? "--longpress " : string.Empty)}{(int)key}"))
                           .ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Sends a key event to the device with <see cref="InputSource.Keyboard" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="key">The key's code.</param>
        /// <param name="map">The map used for key conversion.</param>
        /// <param name="alt">Indicates whether the alt key must be pressed.</param>
        /// <param name="shift">Indicates whether the shift key must be pressed.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key"/> is less than zero.</exception>
        /// <remarks>
        ///     Not all key events are supported (e.g. media events).
        /// </remarks>
        public static void SendMappedKeyEvent(this IShell shell, int key, KeyMap map, bool alt, bool shift)
        {
            // Fixes the language to en, so the en overlay is used for shift and alt text.
            // Validation of shell and key happens in the called overload, so a negative key still
            // raises ArgumentOutOfRangeException from there.
            SendMappedKeyEvent(shell, key, map, "en", alt, shift);
        }

        /// <summary>
        ///     Sends a key event to the device with <see cref="InputSource.Keyboard" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="key">The key's code.</param>
        /// <param name="map">The map used for key conversion.</param>
        /// <param name="twoLetterISOLanguageName">
        ///     The two letter ISO language name to be used for
        ///     conversion.
        /// </param>
        /// <param name="alt">Indicates whether the alt key must be pressed.</param>
        /// <param name="shift">Indicates whether the shift key must be pressed.</param>
        /// <exception cref="ArgumentNullException"><paramref name="twoLetterISOLanguageName"/> is either null or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key"/> is less than zero.</exception>
        /// <remarks>
        ///     Not all key events are supported (e.g. media events).
        /// </remarks>
        public static void SendMappedKeyEvent(this IShell shell, int key, KeyMap map, string twoLetterISOLanguageName, bool alt, bool shift)
        {
            // Arguments are validated in a fixed order: shell, then key, then language name. With
            // several bad arguments, only the first failing check is reported. All three checks
            // run before HasExited is read, so bad arguments throw even when the shell has already
            // exited.
            if (shell == null)
            {
                // Rejects a null receiver before any table lookups take place.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // Negative codes are refused because neither lookup table has a negative key. Zero and
            // positive codes that are missing from the tables are not errors here; they take the
            // table fallback below instead.
            if (key < 0)
            {
                // The message embeds the rejected value with invariant formatting, for example The
                // provided value (-5) is less than zero.
                throw ExFactory.ArgumentOutOfRange(nameof(key),
                                                   FormattableString.Invariant($"The provided value ({key}) is less than zero."));
            }

            // An empty name is rejected as well as null. A non-empty name without an overlay is
            // accepted and falls back to en below. The overlay dictionary uses the default string
            // comparer, which is ordinal and case-sensitive, so de selects the de table while DE
            // falls back to en.
            if (string.IsNullOrEmpty(twoLetterISOLanguageName))
            {
                // The factory builds an exception that covers both the null case and the empty
                // case for this string parameter.
                throw ExFactory.ArgumentNullOrEmpty(nameof(twoLetterISOLanguageName), typeof(string));
            }

            // All mapping work happens only while the shell is alive. After exit, the method
            // returns without writing and without reporting anything, even for keys that would
            // have mapped.
            if (!shell.HasExited)
            {
                // aKey first holds the key translated from the desktop code. It may later be
                // replaced by the overlay's Default key before it is sent.
                AKey aKey;

                // Any KeyMap value other than Forms selects the WPF table, so WPF is the choice
                // for every other value of the map parameter.
                if (map == KeyMap.Forms)
                {
                    // Calling ContainsKey before the indexer avoids KeyNotFoundException, and a
                    // code absent from the table yields the AKey value 0. Example: Forms code 65
                    // maps to AKey.KeyA and 13 to AKey.KeyEnter, while code 16 is not listed and
                    // gives 0.
                    aKey = KeyMaps.Forms.ContainsKey(key) ? KeyMaps.Forms[key] : 0;
                }
                else
                {
                    // The WPF table numbers the same keys differently: letter A is 44 there
                    // instead of 65, and Enter is 6 instead of 13. Passing a code with the wrong
                    // map therefore picks another key. Example: code 65 with the WPF map gives
                    // AKey.KeyV, not AKey.KeyA.
                    aKey = KeyMaps.WPF.ContainsKey(key) ? KeyMaps.WPF[key] : 0;
                }

                // Processing continues only for a key that translated to something other than
                // AKey.KeyUnknown. Otherwise the method ends here without writing any line.
                if (aKey != AKey.KeyUnknown)
                {
                    // mKey describes what the translated key produces on the chosen layout: a key
                    // to send and, optionally, text to type for shift and for alt.
                    MKey mKey;

                    // The language is looked up first and the key second. A known language without
                    // an entry for this key gives UnmappableChar and does not consult the en
                    // overlay.
                    if (KeyMaps.Overlay.ContainsKey(twoLetterISOLanguageName))
                    {
                        // Two lookups in the inner dictionary, ContainsKey and then the indexer,
                        // select the entry. A missing key yields the shared UnmappableChar value
                        // instead of an exception.
                        mKey = KeyMaps.Overlay[twoLetterISOLanguageName].ContainsKey(aKey)
                                   ? KeyMaps.Overlay[twoLetterISOLanguageName][aKey]
                                   : KeyMaps.UnmappableChar;
                    }
                    else
                    {
                        // Unknown language names, such as fr, use the en overlay. Keys absent
                        // there also give UnmappableChar, so the behaviour matches a known
                        // language with a missing entry.
                        mKey = KeyMaps.Overlay["en"].ContainsKey(aKey) ? KeyMaps.Overlay["en"][aKey] : KeyMaps.UnmappableChar;
                    }

                    // UnmappableChar has Default equal to AKey.KeyUnknown, so this test is how the
                    // code detects that the overlay had no entry. Such keys, for example Enter,
                    // Tab or the function keys, skip all modifier handling and are sent unchanged
                    // as their translated key.
                    if (mKey.Default != AKey.KeyUnknown)
                    {
                        // Alt is tested before shift, so when both flags are set and the entry has
                        // alt text, the alt text wins. The AltLeft and AltRight comparisons stop
                        // an alt key itself from being replaced by text. Example with de: Forms
                        // code 81 gives KeyQ, whose entry has alt text @. If the entry has no alt
                        // text, as for KeyA, the code falls through to the shift test.
                        if (alt && aKey != AKey.KeyAltLeft && aKey != AKey.KeyAltRight && mKey.Alt != null)
                        {
                            // Writes the alt string between double quotes exactly as stored in the
                            // overlay; none of the alt strings in the tables contains a double
                            // quote. The line always names the touchscreen source and does not use
                            // a numeric key code, so the device receives characters rather than a
                            // key press. With de and KeyQ the line is input touchscreen text "@".
                            shell.WriteLine("input touchscreen text \"" + mKey.Alt + '"');

                            // Returning here means the translated key is not also sent as a
                            // keyevent when text has already been typed for it.
                            return;
                        }

                        // Reached when alt is false, the key is an alt key, or the entry has no
                        // alt text. The shift keys are excluded in the same way the alt keys were.
                        // Example with en: Forms code 187 gives KeyPlus, whose entry has shift
                        // text +. KeyBackslash in either overlay has no shift text, so with shift
                        // it falls through and is sent as a key.
                        if (shift && aKey != AKey.KeyShiftLeft && aKey != AKey.KeyShiftRight && mKey.Shift != null)
                        {
                            // Each double quote inside the shift text is escaped with a backslash,
                            // so it stays inside the quoted argument. Example with en:
                            // KeyApostrophe has shift text ", so the line becomes input
                            // touchscreen text "\"". In the de overlay, Key2 also has shift text
                            // ". The comparison is ordinal, so only the plain double-quote
                            // character is matched.
                            shell.WriteLine("input touchscreen text \"" + mKey.Shift.Replace("\"", "\\\"", StringComparison.Ordinal) + '"');

                            // As in the alt branch, the key is not sent in addition to the typed
                            // text.
                            return;
                        }

                        // With no applicable modifier text, the key sent is the overlay's Default,
                        // which can differ from the translated key. Example: with en, KeyPlus has
                        // Default KeyEquals, so Forms code 187 without shift sends KeyEquals; with
                        // de, KeyLeftBracket has Default KeyBackslash.
                        aKey = mKey.Default;
                    }

                    // Sends the final key as a plain number, with no source token and no
                    // long-press flag. This line is reached for keys without an overlay entry,
                    // which carry their translated value, and for mapped keys whose modifier text
                    // did not apply, which carry the overlay's Default.
                    shell.WriteLine(FormattableString.Invariant($"input keyevent {(int)aKey}"));
                }
            }
        }

        /// <summary>
        ///     Sends a key event to the device with <see cref="InputSource.Keyboard" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="key">The key's code.</param>
        /// <param name="map">The map used for key conversion.</param>
        /// <param name="alt">Indicates whether the alt key must be pressed.</param>
        /// <param name="shift">Indicates whether the shift key must be pressed.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key"/> is less than zero.</exception>
        /// <remarks>
        ///     Not all key events are supported (e.g. media events).
        /// </remarks>
        public static Task SendMappedKeyEventAsync(this IShell shell, int key, KeyMap map, bool alt, bool shift)
        {
            // Forwards with en as the language and returns the task directly, without an async
            // wrapper of its own. Because the target is async, even a null shell or a negative key
            // becomes a faulted task instead of a synchronous throw.
            return SendMappedKeyEventAsync(shell, key, map, "en", alt, shift);
        }

        /// <summary>
        ///     Sends a key event to the device with <see cref="InputSource.Keyboard" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="key">The key's code.</param>
        /// <param name="map">The map used for key conversion.</param>
        /// <param name="twoLetterISOLanguageName">
        ///     The two letter ISO language name to be used for
        ///     conversion.
        /// </param>
        /// <param name="alt">Indicates whether the alt key must be pressed.</param>
        /// <param name="shift">Indicates whether the shift key must be pressed.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="twoLetterISOLanguageName"/> is either null or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="key"/> is less than zero.</exception>
        /// <remarks>
        ///     Not all key events are supported (e.g. media events).
        /// </remarks>
        public static async Task SendMappedKeyEventAsync(this IShell shell, int key, KeyMap map, string twoLetterISOLanguageName, bool alt, bool shift)
        {
            // Same checks in the same order as the synchronous overload. Because this method is
            // async, each of these exceptions ends up in the returned task rather than being
            // thrown from the call.
            if (shell == null)
            {
                // Stored in the task; a caller that never awaits the task does not observe this
                // error.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // Negative codes are refused for the same reason as in the synchronous version:
            // neither table has negative keys.
            if (key < 0)
            {
                // Carries the rejected value in the message, formatted with the invariant culture.
                throw ExFactory.ArgumentOutOfRange(nameof(key),
                                                   FormattableString.Invariant($"The provided value ({key}) is less than zero."));
            }

            // Null and empty names are refused, while unknown non-empty names are accepted and
            // fall back to en further down.
            if (string.IsNullOrEmpty(twoLetterISOLanguageName))
            {
                // Like the other validation failures here, this faults the returned task.
                throw ExFactory.ArgumentNullOrEmpty(nameof(twoLetterISOLanguageName), typeof(string));
            }

            // An exited shell makes the task complete successfully without writing anything and
            // without doing any mapping.
            if (!shell.HasExited)
            {
                // Starts as the translated desktop key and may be replaced by the overlay's
                // Default before the final write.
                AKey aKey;

                // Forms selects the Forms table; every other map value selects WPF, exactly as in
                // the synchronous method.
                if (map == KeyMap.Forms)
                {
                    // A Forms code missing from the table falls back to AKey value 0; for example,
                    // code 16 has no entry.
                    aKey = KeyMaps.Forms.ContainsKey(key) ? KeyMaps.Forms[key] : 0;
                }
                else
                {
                    // WPF codes differ from Forms codes for the same key, for example A is 44 here
                    // and 65 in Forms.
                    aKey = KeyMaps.WPF.ContainsKey(key) ? KeyMaps.WPF[key] : 0;
                }

                // Keys that translated to AKey.KeyUnknown end the method without any write.
                if (aKey != AKey.KeyUnknown)
                {
                    // Holds the overlay entry: the replacement key plus the optional shift and alt
                    // texts.
                    MKey mKey;

                    // The language must match an overlay name exactly, because the dictionary's
                    // string comparison is case-sensitive.
                    if (KeyMaps.Overlay.ContainsKey(twoLetterISOLanguageName))
                    {
                        // A key missing from a known language's overlay yields UnmappableChar; the
                        // en overlay is not consulted in that case.
                        mKey = KeyMaps.Overlay[twoLetterISOLanguageName].ContainsKey(aKey)
                                   ? KeyMaps.Overlay[twoLetterISOLanguageName][aKey]
                                   : KeyMaps.UnmappableChar;
                    }
                    else
                    {
                        // Languages without an overlay use en, with the same UnmappableChar
                        // fallback for missing keys.
                        mKey = KeyMaps.Overlay["en"].ContainsKey(aKey) ? KeyMaps.Overlay["en"][aKey] : KeyMaps.UnmappableChar;
                    }

                    // Entries found in an overlay have a Default other than AKey.KeyUnknown;
                    // UnmappableChar does not, so unmapped keys bypass the modifier logic and are
                    // sent as translated.
                    if (mKey.Default != AKey.KeyUnknown)
                    {
                        // Alt text has priority over shift text, and alt keys themselves never
                        // turn into text; an entry without alt text lets the code continue to the
                        // shift test.
                        if (alt && aKey != AKey.KeyAltLeft && aKey != AKey.KeyAltRight && mKey.Alt != null)
                        {
                            // Types the alt string between double quotes through the touchscreen
                            // text command and awaits the write without capturing the
                            // synchronization context.
                            await shell.WriteLineAsync("input touchscreen text \"" + mKey.Alt + '"').ConfigureAwait(false);

                            // Typed text replaces the key event, so no keyevent line follows in
                            // this case.
                            return;
                        }

                        // Shift keys are excluded so that pressing shift alone is still sent as a
                        // key; an entry without shift text falls through to the Default key.
                        if (shift && aKey != AKey.KeyShiftLeft && aKey != AKey.KeyShiftRight && mKey.Shift != null)
                        {
                            // Escapes embedded double quotes before quoting, so a shift text of "
                            // is written as "\"", and awaits the write.
                            await shell.WriteLineAsync("input touchscreen text \"" + mKey.Shift.Replace("\"", "\\\"", StringComparison.Ordinal) + '"')
                                       .ConfigureAwait(false);

                            // Ends after the text is written; the Default key is not sent.
                            return;
                        }

                        // Replaces the translated key with the layout's Default key, for example
                        // KeyPlus becomes KeyEquals in the en overlay.
                        aKey = mKey.Default;
                    }

                    // Writes input keyevent followed by the final key's number and awaits the
                    // write; the task completes when that write completes.
                    await shell.WriteLineAsync(FormattableString.Invariant($"input keyevent {(int)aKey}")).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        ///     Sends a swipe event to the device with <see cref="InputSource.Touchscreen" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <param name="x1">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y1">The vertical axis of the tap event in pixels.</param>
        /// <param name="ms">
        ///     The duration in milliseconds. A small amount, eg. 300 ms, results in a high-velocity
        ///     scroll, while a larger amount, eg. 1000 ms, results in a low-velocity one.
        /// </param>
        /// <remarks>
        ///     Not all swipe events are supported (e.g. outside the touchscreen).
        /// </remarks>
        public static void SendSwipe(this IShell shell, int x, int y, int x1, int y1, int ms = 0)
        {
            // Uses InputSource.Touchscreen as the source and forwards ms unchanged, so a zero or
            // negative duration still means that no duration argument is written.
            SendSwipe(shell, InputSource.Touchscreen, x, y, x1, y1, ms);
        }

        /// <summary>
        ///     Sends a swipe event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <param name="x1">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y1">The vertical axis of the tap event in pixels.</param>
        /// <param name="ms">
        ///     The duration in milliseconds. A small amount, eg. 300 ms, results in a high-velocity
        ///     scroll, while a larger amount, eg. 1000 ms, results in a low-velocity one.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        /// <remarks>
        ///     Not all swipe events are supported (e.g. outside the display area).
        /// </remarks>
        public static void SendSwipe(this IShell shell, InputSource source, int x, int y, int x1, int y1, int ms = 0)
        {
            // The shell is checked before anything else; swipe coordinates are not validated at
            // all.
            if (shell == null)
            {
                // Throws the argument exception synchronously, since this overload is not async.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // Nothing is written once the shell has exited; the call still returns normally.
            if (!shell.HasExited)
            {
                // The duration is appended only when ms is greater than zero, preceded by one
                // space like the other parts. Example: x=100, y=200, x1=100, y1=800, ms=300 gives
                // input {token} swipe 100 200 100 800 300; with ms=0, the line ends after 800.
                // Coordinates are written as given, including negative values, and the inner
                // Invariant call formats the duration with the invariant culture as well.
                shell.WriteLine(FormattableString.Invariant($"input {source.GetEnumString()} swipe {x} {y} {x1} {y1}{(ms > 0 ? FormattableString.Invariant($" {ms}") : string.Empty)}"));
            }
        }

        /// <summary>
        ///     Sends a swipe event to the device with <see cref="InputSource.Touchscreen" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <param name="x1">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y1">The vertical axis of the tap event in pixels.</param>
        /// <param name="ms">
        ///     The duration in milliseconds. A small amount, eg. 300 ms, results in a high-velocity
        ///     scroll, while a larger amount, eg. 1000 ms, results in a low-velocity one.
        /// </param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <remarks>
        ///     Not all swipe events are supported (e.g. outside the touchscreen).
        /// </remarks>
        public static Task SendSwipeAsync(this IShell shell, int x, int y, int x1, int y1, int ms = 0)
        {
            // Forwards with InputSource.Touchscreen and returns the target's task directly, so
            // argument errors reach the caller as a faulted task.
            return SendSwipeAsync(shell, InputSource.Touchscreen, x, y, x1, y1, ms);
        }

        /// <summary>
        ///     Sends a swipe event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <param name="x1">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y1">The vertical axis of the tap event in pixels.</param>
        /// <param name="ms">
        ///     The duration in milliseconds. A small amount, eg. 300 ms, results in a high-velocity
        ///     scroll, while a larger amount, eg. 1000 ms, results in a low-velocity one.
        /// </param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        /// <remarks>
        ///     Not all swipe events are supported (e.g. outside the display area).
        /// </remarks>
        public static async Task SendSwipeAsync(this IShell shell, InputSource source, int x, int y, int x1, int y1, int ms = 0)
        {
            // Because this method is async, a null shell faults the returned task rather than
            // throwing at the call.
            if (shell == null)
            {
                // Captured in the task; no command text has been built at this point.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // An exited shell yields a completed task with no write.
            if (!shell.HasExited)
            {
                // Builds the same swipe line as the synchronous overload, with the duration
                // appended only when ms is positive, and awaits the write without capturing the
                // synchronization context.
                await shell.WriteLineAsync(FormattableString.Invariant($"input {source.GetEnumString()} swipe {x} {y} {x1} {y1}{(ms > 0 ? FormattableString.Invariant($" {ms}") : string.Empty)}"))
                           .ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Sends a tap event to the device with <see cref="InputSource.Touchscreen" /> as event
        ///     input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <remarks>
        ///     Not all tap events are supported (e.g. outside the touchscreen).
        /// </remarks>
        public static void SendTap(this IShell shell, int x, int y)
        {
            // Uses InputSource.Touchscreen as the source; the coordinates are passed through
            // untouched.
            SendTap(shell, InputSource.Touchscreen, x, y);
        }

        /// <summary>
        ///     Sends a tap event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        /// <remarks>
        ///     Not all tap events are supported (e.g. outside the touchscreen).
        /// </remarks>
        public static void SendTap(this IShell shell, InputSource source, int x, int y)
        {
            // Only the shell is checked; x and y may be any integers, including negative values or
            // values beyond the screen.
            if (shell == null)
            {
                // Thrown synchronously, before anything is written.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // After the shell has exited, the tap is silently dropped.
            if (!shell.HasExited)
            {
                // Produces input {token} tap x y with one space between parts, for example input
                // {token} tap 540 960. Invariant formatting keeps the coordinates as plain digits
                // with an ASCII minus sign for negative values.
                shell.WriteLine(FormattableString.Invariant($"input {source.GetEnumString()} tap {x} {y}"));
            }
        }

        /// <summary>
        ///     Sends a tap event to the device with <see cref="InputSource.Touchscreen" /> as event
        ///     input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <remarks>
        ///     Not all tap events are supported (e.g. outside the touchscreen).
        /// </remarks>
        public static Task SendTapAsync(this IShell shell, int x, int y)
        {
            // Returns the task of the sourced overload with InputSource.Touchscreen, without
            // adding an async layer of its own.
            return SendTapAsync(shell, InputSource.Touchscreen, x, y);
        }

        /// <summary>
        ///     Sends a tap event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="x">The horizontal axis of the tap event in pixels.</param>
        /// <param name="y">The vertical axis of the tap event in pixels.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        /// <remarks>
        ///     Not all tap events are supported (e.g. outside the touchscreen).
        /// </remarks>
        public static async Task SendTapAsync(this IShell shell, InputSource source, int x, int y)
        {
            // A null shell ends up as the exception of the returned task.
            if (shell == null)
            {
                // Captured in the task rather than thrown to the caller directly.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // With an exited shell, the task completes without writing the tap.
            if (!shell.HasExited)
            {
                // Awaits the write of the same tap line that the synchronous overload builds,
                // resuming without the caller's synchronization context.
                await shell.WriteLineAsync(FormattableString.Invariant($"input {source.GetEnumString()} tap {x} {y}")).ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     Sends a text event to the device with <see cref="InputSource.Touchscreen" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="text">The event text.</param>
        /// <remarks>
        ///     Text is limited to ASCII only, with the exception of spaces and emojis (e.g. UTF-8/16 symbols). Special characters
        ///     are not supported.
        /// </remarks>
        /// <exception cref="ArgumentNullException"> <paramref name="text" /> is <see langword="null" />. </exception>
        public static void SendText(this IShell shell, string text)
        {
            // Uses InputSource.Touchscreen as the source; null text is still rejected by the
            // called overload.
            SendText(shell, InputSource.Touchscreen, text);
        }

        /// <summary>
        ///     Sends a text event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="text">The event text.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        /// <exception cref="ArgumentNullException"> <paramref name="text" /> is <see langword="null" />. </exception>
        /// <remarks>
        ///     Text is limited to ASCII only, with the exception of spaces and emojis (e.g. UTF-8/16 symbols). Special characters
        ///     are not supported.
        /// </remarks>
        public static void SendText(this IShell shell, InputSource source, string text)
        {
            // The shell is checked first, so with both shell and text null, the shell error is the
            // one reported.
            if (shell == null)
            {
                // Thrown synchronously because this overload is not async.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // Null text is an error, but an empty string passes this check and is still quoted and
            // sent as an empty text command.
            if (text == null)
            {
                // Both null checks run before HasExited, so null text throws even for an exited
                // shell.
                throw ExFactory.ArgumentNull(nameof(text), typeof(string));
            }

            // Once the shell has exited, the text is not written and no error is raised.
            if (!shell.HasExited)
            {
                // Uses plain concatenation because there are no numbers to format. The text goes
                // through ToolBox.Quote with the argument 2, and the result becomes everything
                // after the word text, so the quoting rules live entirely in that helper.
                shell.WriteLine("input " + source.GetEnumString() + " text " + ToolBox.Quote(text, 2));
            }
        }

        /// <summary>
        ///     Sends a text event to the device with <see cref="InputSource.Touchscreen" /> as event input source.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="text">The event text.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <remarks>
        ///     Text is limited to ASCII only, with the exception of spaces and emojis (e.g. UTF-8/16 symbols). Special characters
        ///     are not supported.
        /// </remarks>
        /// <exception cref="ArgumentNullException"> <paramref name="text" /> is <see langword="null" />. </exception>
        public static Task SendTextAsync(this IShell shell, string text)
        {
            // Forwards with InputSource.Touchscreen; because the target is async, a null text
            // becomes a faulted task rather than an immediate throw.
            return SendTextAsync(shell, InputSource.Touchscreen, text);
        }

        /// <summary>
        ///     Sends a text event to the device.
        /// </summary>
        /// <param name="shell"></param>
        /// <param name="source">The event input source.</param>
        /// <param name="text">The event text.</param>
        /// <returns>A task that represents the asynchronous loop operation.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="source" /> is not a
        ///     valid <see cref="InputSource" /> value.
        /// </exception>
        /// <exception cref="ArgumentNullException"> <paramref name="text" /> is <see langword="null" />. </exception>
        /// <remarks>
        ///     Text is limited to ASCII only, with the exception of spaces and emojis (e.g. UTF-8/16 symbols). Special characters
        ///     are not supported.
        /// </remarks>
        public static async Task SendTextAsync(this IShell shell, InputSource source, string text)
        {
            // Checks run in the same order as the synchronous version, but each failure faults the
            // returned task.
            if (shell == null)
            {
                // Stored in the task; it is observed only when the caller awaits the task.
                throw ExFactory.ArgumentNull(nameof(shell), typeof(IShell));
            }

            // Empty text is allowed; only null is refused.
            if (text == null)
            {
                // Like the shell check, this failure is delivered through the returned task.
                throw ExFactory.ArgumentNull(nameof(text), typeof(string));
            }

            // An exited shell leaves the task completed successfully without a write.
            if (!shell.HasExited)
            {
                // Builds the same quoted text line as the synchronous overload and awaits the
                // write without capturing the synchronization context.
                await shell.WriteLineAsync("input " + source.GetEnumString() + " text " + ToolBox.Quote(text, 2)).ConfigureAwait(false);
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    ///     Represents the event format for the input extension methods.
    /// </summary>
    /// <seealso cref="InputExtensions" />
    public class KeyEvent : IKeyEvent
    {
        #region Constructors and destructors

        /// <summary>
        /// Chains to the two-argument constructor with longPress false, so a key created this way
        /// is a normal short press.
        /// </summary>
        public KeyEvent(AKey keyEvent)
            : this(keyEvent, false)
        {}

        /// <summary>
        /// Stores both values as given; the key is not validated, so any AKey value, including one
        /// outside the named members, is accepted.
        /// </summary>
        public KeyEvent(AKey keyEvent, bool longPress)
        {
            // Key has no setter, so it is fixed once the constructor finishes.
            Key = keyEvent;
            // Fixed at construction as well, which makes each KeyEvent immutable and safe to share
            // between callers.
            LongPress = longPress;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read-only after construction; this is the key an event of this type represents.
        /// </summary>
        public AKey Key { get; }

        /// <summary>
        /// True when the event stands for a long press. Like Key, it has only a getter and never
        /// changes.
        /// </summary>
        public bool LongPress { get; }
        #endregion
    }

    /// <summary>
    /// Holds the shared lookup state for SendMappedKeyEvent. Forms and WPF map desktop key codes to
    /// AKey; their letter codes are 65 to 90 and 44 to 69, matching System.Windows.Forms.Keys and
    /// System.Windows.Input.Key. Overlay maps a two-letter language name to per-key MKey entries.
    /// The tables are built from collection initializers on first use of the class, so a duplicate
    /// key in any of them would make that first use throw.
    /// </summary>
    internal static class KeyMaps
    {
        #region Properties

        /// <summary>
        /// The fallback returned when an overlay has no entry for a key. Its Default is
        /// AKey.KeyUnknown and it has no shift or alt text, so callers compare Default with
        /// KeyUnknown to detect it and then send the translated key unchanged.
        /// </summary>
        public static MKey UnmappableChar { get; } = new(AKey.KeyUnknown);

        /// <summary>
        ///     <see href="https://developer.android.com/reference/android/view/KeyEvent">Android Keycode documentation.</see>
        /// </summary>
        public static Dictionary<int, AKey> Forms { get; } = new()
                                                             {
                                                                 {
                                                                     8, AKey.KeyDel
                                                                 },
                                                                 {
                                                                     9, AKey.KeyTab
                                                                 },
                                                                 {
                                                                     12, AKey.KeyClear
                                                                 },
                                                                 {
                                                                     13, AKey.KeyEnter
                                                                 },
                                                                 {
                                                                     19, AKey.KeyBreak
                                                                 },
                                                                 {
                                                                     20, AKey.KeyCapsLock
                                                                 },
                                                                 {
                                                                     27, AKey.KeyEscape
                                                                 },
                                                                 {
                                                                     32, AKey.KeySpace
                                                                 },
                                                                 {
                                                                     33, AKey.KeyPageUp
                                                                 },
                                                                 {
                                                                     34, AKey.KeyPageDown
                                                                 },
                                                                 {
                                                                     35, AKey.KeyMoveEnd
                                                                 },
                                                                 {
                                                                     36, AKey.KeyMoveHome
                                                                 },
                                                                 {
                                                                     37, AKey.KeyDPadLeft
                                                                 },
                                                                 {
                                                                     38, AKey.KeyDPadUp
                                                                 },
                                                                 {
                                                                     39, AKey.KeyDPadRight
                                                                 },
                                                                 {
                                                                     40, AKey.KeyDPadDown
                                                                 },
                                                                 {
                                                                     41, AKey.KeyButtonSelect
                                                                 },
                                                                 {
                                                                     45, AKey.KeyInsert
                                                                 },
                                                                 {
                                                                     46, AKey.KeyForwardDel
                                                                 },
                                                                 {
                                                                     48, AKey.Key0
                                                                 },
                                                                 {
                                                                     49, AKey.Key1
                                                                 },
                                                                 {
                                                                     50, AKey.Key2
                                                                 },
                                                                 {
                                                                     51, AKey.Key3
                                                                 },
                                                                 {
                                                                     52, AKey.Key4
                                                                 },
                                                                 {
                                                                     53, AKey.Key5
                                                                 },
                                                                 {
                                                                     54, AKey.Key6
                                                                 },
                                                                 {
                                                                     55, AKey.Key7
                                                                 },
                                                                 {
                                                                     56, AKey.Key8
                                                                 },
                                                                 {
                                                                     57, AKey.Key9
                                                                 },
                                                                 {
                                                                     65, AKey.KeyA
                                                                 },
                                                                 {
                                                                     66, AKey.KeyB
                                                                 },
                                                                 {
                                                                     67, AKey.KeyC
                                                                 },
                                                                 {
                                                                     68, AKey.KeyD
                                                                 },
                                                                 {
                                                                     69, AKey.KeyE
                                                                 },
                                                                 {
                                                                     70, AKey.KeyF
                                                                 },
                                                                 {
                                                                     71, AKey.KeyG
                                                                 },
                                                                 {
                                                                     72, AKey.KeyH
                                                                 },
                                                                 {
                                                                     73, AKey.KeyI
                                                                 },
                                                                 {
                                                                     74, AKey.KeyJ
                                                                 },
                                                                 {
                                                                     75, AKey.KeyK
                                                                 },
                                                                 {
                                                                     76, AKey.KeyL
                                                                 },
                                                                 {
                                                                     77, AKey.KeyM
                                                                 },
                                                                 {
                                                                     78, AKey.KeyN
                                                                 },
                                                                 {
                                                                     79, AKey.KeyO
                                                                 },
                                                                 {
                                                                     80, AKey.KeyP
                                                                 },
                                                                 {
                                                                     81, AKey.KeyQ
                                                                 },
                                                                 {
                                                                     82, AKey.KeyR
                                                                 },
                                                                 {
                                                                     83, AKey.KeyS
                                                                 },
                                                                 {
                                                                     84, AKey.KeyT
                                                                 },
                                                                 {
                                                                     85, AKey.KeyU
                                                                 },
                                                                 {
                                                                     86, AKey.KeyV
                                                                 },
                                                                 {
                                                                     87, AKey.KeyW
                                                                 },
                                                                 {
                                                                     88, AKey.KeyX
                                                                 },
                                                                 {
                                                                     89, AKey.KeyY
                                                                 },
                                                                 {
                                                                     90, AKey.KeyZ
                                                                 },
                                                                 {
                                                                     93, AKey.KeyAppSwitch
                                                                 },
                                                                 {
                                                                     96, AKey.KeyNumPad0
                                                                 },
                                                                 {
                                                                     97, AKey.KeyNumPad1
                                                                 },
                                                                 {
                                                                     98, AKey.KeyNumPad2
                                                                 },
                                                                 {
                                                                     99, AKey.KeyNumPad3
                                                                 },
                                                                 {
                                                                     100, AKey.KeyNumPad4
                                                                 },
                                                                 {
                                                                     101, AKey.KeyNumPad5
                                                                 },
                                                                 {
                                                                     102, AKey.KeyNumPad6
                                                                 },
                                                                 {
                                                                     103, AKey.KeyNumPad7
                                                                 },
                                                                 {
                                                                     104, AKey.KeyNumPad8
                                                                 },
                                                                 {
                                                                     105, AKey.KeyNumPad9
                                                                 },
                                                                 {
                                                                     106, AKey.KeyNumPadMultiply
                                                                 },
                                                                 {
                                                                     107, AKey.KeyNumPadAdd
                                                                 },
                                                                 {
                                                                     109, AKey.KeyNumPadSubtract
                                                                 },
                                                                 {
                                                                     110, AKey.KeyNumPadComma
                                                                 },
                                                                 {
                                                                     111, AKey.KeyNumPadDivide
                                                                 },
                                                                 {
                                                                     144, AKey.KeyNumLock
                                                                 },
                                                                 {
                                                                     112, AKey.KeyF1
                                                                 },
                                                                 {
                                                                     113, AKey.KeyF2
                                                                 },
                                                                 {
                                                                     114, AKey.KeyF3
                                                                 },
                                                                 {
                                                                     115, AKey.KeyF4
                                                                 },
                                                                 {
                                                                     116, AKey.KeyF5
                                                                 },
                                                                 {
                                                                     117, AKey.KeyF6
                                                                 },
                                                                 {
                                                                     118, AKey.KeyF7
                                                                 },
                                                                 {
                                                                     119, AKey.KeyF8
                                                                 },
                                                                 {
                                                                     120, AKey.KeyF9
                                                                 },
                                                                 {
                                                                     121, AKey.KeyF10
                                                                 },
                                                                 {
                                                                     122, AKey.KeyF11
                                                                 },
                                                                 {
                                                                     123, AKey.KeyF12
                                                                 },
                                                                 {
                                                                     145, AKey.KeyScrollLock
                                                                 },
                                                                 {
                                                                     173, AKey.KeyVolumeMute
                                                                 },
                                                                 {
                                                                     174, AKey.KeyVolumeDown
                                                                 },
                                                                 {
                                                                     175, AKey.KeyVolumeUp
                                                                 },
                                                                 {
                                                                     176, AKey.KeyMediaNext
                                                                 },
                                                                 {
                                                                     177, AKey.KeyMediaPrevious
                                                                 },
                                                                 {
                                                                     178, AKey.KeyMediaStop
                                                                 },
                                                                 {
                                                                     179, AKey.KeyMediaPlayPause
                                                                 },
                                                                 {
                                                                     186, AKey.KeySemicolon
                                                                 },
                                                                 {
                                                                     187, AKey.KeyPlus
                                                                 },
                                                                 {
                                                                     188, AKey.KeyComma
                                                                 },
                                                                 {
                                                                     189, AKey.KeyMinus
                                                                 },
                                                                 {
                                                                     190, AKey.KeyPeriod
                                                                 },
                                                                 {
                                                                     191, AKey.KeySlash
                                                                 },
                                                                 {
                                                                     192, AKey.KeyGrave
                                                                 },
                                                                 {
                                                                     219, AKey.KeyLeftBracket
                                                                 },
                                                                 {
                                                                     220, AKey.KeyPound
                                                                 },
                                                                 {
                                                                     221, AKey.KeyRightBracket
                                                                 },
                                                                 {
                                                                     222, AKey.KeyApostrophe
                                                                 },
                                                                 {
                                                                     226, AKey.KeyBackslash
                                                                 }
                                                             };

        /// <summary>
        ///     <see href="https://learn.microsoft.com/en-us/dotnet/api/system.windows.input.key?view=windowsdesktop-8.0">
        ///         WPF Key
        ///         Events documentation</see>.
        /// </summary>
        public static Dictionary<int, AKey> WPF { get; } = new()
                                                           {
                                                               {
                                                                   2, AKey.KeyDel
                                                               },
                                                               {
                                                                   3, AKey.KeyTab
                                                               },
                                                               {
                                                                   5, AKey.KeyClear
                                                               },
                                                               {
                                                                   6, AKey.KeyEnter
                                                               },
                                                               {
                                                                   7, AKey.KeyBreak
                                                               },
                                                               {
                                                                   8, AKey.KeyCapsLock
                                                               },
                                                               {
                                                                   13, AKey.KeyEscape
                                                               },
                                                               {
                                                                   18, AKey.KeySpace
                                                               },
                                                               {
                                                                   19, AKey.KeyPageUp
                                                               },
                                                               {
                                                                   20, AKey.KeyPageDown
                                                               },
                                                               {
                                                                   21, AKey.KeyMoveEnd
                                                               },
                                                               {
                                                                   22, AKey.KeyMoveHome
                                                               },
                                                               {
                                                                   23, AKey.KeyDPadLeft
                                                               },
                                                               {
                                                                   24, AKey.KeyDPadUp
                                                               },
                                                               {
                                                                   25, AKey.KeyDPadRight
                                                               },
                                                               {
                                                                   26, AKey.KeyDPadDown
                                                               },
                                                               {
                                                                   27, AKey.KeyButtonSelect
                                                               },
                                                               {
                                                                   31, AKey.KeyInsert
                                                               },
                                                               {
                                                                   32, AKey.KeyForwardDel
                                                               },
                                                               {
                                                                   34, AKey.Key0
                                                               },
                                                               {
                                                                   35, AKey.Key1
                                                               },
                                                               {
                                                                   36, AKey.Key2
                                                               },
                                                               {
                                                                   37, AKey.Key3
                                                               },
                                                               {
                                                                   38, AKey.Key4
                                                               },
                                                               {
                                                                   39, AKey.Key5
                                                               },
                                                               {
                                                                   40, AKey.Key6
                                                               },
                                                               {
                                                                   41, AKey.Key7
                                                               },
                                                               {
                                                                   42, AKey.Key8
                                                               },
                                                               {
                                                                   43, AKey.Key9
                                                               },
                                                               {
                                                                   44, AKey.KeyA
                                                               },
                                                               {
                                                                   45, AKey.KeyB
                                                               },
                                                               {
                                                                   46, AKey.KeyC
                                                               },
                                                               {
                                                                   47, AKey.KeyD
                                                               },
                                                               {
                                                                   48, AKey.KeyE
                                                               },
                                                               {
                                                                   49, AKey.KeyF
                                                               },
                                                               {
                                                                   50, AKey.KeyG
                                                               },
                                                               {
                                                                   51, AKey.KeyH
                                                               },
                                                               {
                                                                   52, AKey.KeyI
                                                               },
                                                               {
                                                                   53, AKey.KeyJ
                                                               },
                                                               {
                                                                   54, AKey.KeyK
                                                               },
                                                               {
                                                                   55, AKey.KeyL
                                                               },
                                                               {
                                                                   56, AKey.KeyM
                                                               },
                                                               {
                                                                   57, AKey.KeyN
                                                               },
                                                               {
                                                                   58, AKey.KeyO
                                                               },
                                                               {
                                                                   59, AKey.KeyP
                                                               },
                                                               {
                                                                   60, AKey.KeyQ
                                                               },
                                                               {
                                                                   61, AKey.KeyR
                                                               },
                                                               {
                                                                   62, AKey.KeyS
                                                               },
                                                               {
                                                                   63, AKey.KeyT
                                                               },
                                                               {
                                                                   64, AKey.KeyU
                                                               },
                                                               {
                                                                   65, AKey.KeyV
                                                               },
                                                               {
                                                                   66, AKey.KeyW
                                                               },
                                                               {
                                                                   67, AKey.KeyX
                                                               },
                                                               {
                                                                   68, AKey.KeyY
                                                               },
                                                               {
                                                                   69, AKey.KeyZ
                                                               },
                                                               {
                                                                   72, AKey.KeyAppSwitch
                                                               },
                                                               {
                                                                   74, AKey.KeyNumPad0
                                                               },
                                                               {
                                                                   75, AKey.KeyNumPad1
                                                               },
                                                               {
                                                                   76, AKey.KeyNumPad2
                                                               },
                                                               {
                                                                   77, AKey.KeyNumPad3
                                                               },
                                                               {
                                                                   78, AKey.KeyNumPad4
                                                               },
                                                               {
                                                                   79, AKey.KeyNumPad5
                                                               },
                                                               {
                                                                   80, AKey.KeyNumPad6
                                                               },
                                                               {
                                                                   81, AKey.KeyNumPad7
                                                               },
                                                               {
                                                                   82, AKey.KeyNumPad8
                                                               },
                                                               {
                                                                   83, AKey.KeyNumPad9
                                                               },
                                                               {
                                                                   84, AKey.KeyNumPadMultiply
                                                               },
                                                               {
                                                                   85, AKey.KeyNumPadAdd
                                                               },
                                                               {
                                                                   87, AKey.KeyNumPadSubtract
                                                               },
                                                               {
                                                                   88, AKey.KeyNumPadComma
                                                               },
                                                               {
                                                                   89, AKey.KeyNumPadDivide
                                                               },
                                                               {
                                                                   114, AKey.KeyNumLock
                                                               },
                                                               {
                                                                   90, AKey.KeyF1
                                                               },
                                                               {
                                                                   91, AKey.KeyF2
                                                               },
                                                               {
                                                                   92, AKey.KeyF3
                                                               },
                                                               {
                                                                   93, AKey.KeyF4
                                                               },
                                                               {
                                                                   94, AKey.KeyF5
                                                               },
                                                               {
                                                                   95, AKey.KeyF6
                                                               },
                                                               {
                                                                   96, AKey.KeyF7
                                                               },
                                                               {
                                                                   97, AKey.KeyF8
                                                               },
                                                               {
                                                                   98, AKey.KeyF9
                                                               },
                                                               {
                                                                   99, AKey.KeyF10
                                                               },
                                                               {
                                                                   100, AKey.KeyF11
                                                               },
                                                               {
                                                                   101, AKey.KeyF12
                                                               },
                                                               {
                                                                   115, AKey.KeyScrollLock
                                                               },
                                                               {
                                                                   129, AKey.KeyVolumeMute
                                                               },
                                                               {
                                                                   130, AKey.KeyVolumeDown
                                                               },
                                                               {
                                                                   131, AKey.KeyVolumeUp
                                                               },
                                                               {
                                                                   132, AKey.KeyMediaNext
                                                               },
                                                               {
                                                                   133, AKey.KeyMediaPrevious
                                                               },
                                                               {
                                                                   134, AKey.KeyMediaStop
                                                               },
                                                               {
                                                                   135, AKey.KeyMediaPlayPause
                                                               },
                                                               {
                                                                   140, AKey.KeySemicolon
                                                               },
                                                               {
                                                                   141, AKey.KeyPlus
                                                               },
                                                               {
                                                                   142, AKey.KeyComma
                                                               },
                                                               {
                                                                   143, AKey.KeyMinus
                                                               },
                                                               {
                                                                   144, AKey.KeyPeriod
                                                               },
                                                               {
                                                                   145, AKey.KeySlash
                                                               },
                                                               {
                                                                   146, AKey.KeyGrave
                                                               },
                                                               {
                                                                   149, AKey.KeyLeftBracket
                                                               },
                                                               {
                                                                   150, AKey.KeyPound
                                                               },
                                                               {
                                                                   151, AKey.KeyRightBracket
                                                               },
                                                               {
                                                                   152, AKey.KeyApostrophe
                                                               },
                                                               {
                                                                   154, AKey.KeyBackslash
                                                               }
                                                           };

        /// <summary>
        ///     A double dictionary holding the keyboard layout overlays, and their two letter ISO language name.
        ///     Use the overlay (character) matching the key language.
        /// </summary>
        public static Dictionary<string, Dictionary<AKey, MKey>> Overlay { get; } = new()
                                                                                    {
                                                                                        {
                                                                                            "de",
                                                                                            new Dictionary<AKey, MKey>
                                                                                            {
                                                                                                {
                                                                                                    AKey.Key0, new MKey(AKey.Key0, "=", "}")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key1, new MKey(AKey.Key1, "!")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key2, new MKey(AKey.Key2, "\"", "²")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key3, new MKey(AKey.Key3, "§", "³")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key4, new MKey(AKey.Key4, "$")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key5, new MKey(AKey.Key5, "%")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key6, new MKey(AKey.Key6, "&")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key7, new MKey(AKey.Key7, "/", "{")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key8, new MKey(AKey.Key8, "(", "[")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key9, new MKey(AKey.Key9, ")", "]")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyA, new MKey(AKey.KeyA, "A")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyB, new MKey(AKey.KeyB, "B")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyC, new MKey(AKey.KeyC, "C")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyD, new MKey(AKey.KeyD, "D")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyE, new MKey(AKey.KeyE, "E", "€")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyF, new MKey(AKey.KeyF, "F")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyG, new MKey(AKey.KeyG, "G")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyH, new MKey(AKey.KeyH, "H")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyI, new MKey(AKey.KeyI, "I")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyJ, new MKey(AKey.KeyJ, "J")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyK, new MKey(AKey.KeyK, "K")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyL, new MKey(AKey.KeyL, "L")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyM, new MKey(AKey.KeyM, "M", "µ")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyN, new MKey(AKey.KeyN, "N")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyO, new MKey(AKey.KeyO, "O")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyP, new MKey(AKey.KeyP, "P")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyQ, new MKey(AKey.KeyQ, "Q", "@")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyR, new MKey(AKey.KeyR, "R")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyS, new MKey(AKey.KeyS, "S")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyT, new MKey(AKey.KeyT, "T")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyU, new MKey(AKey.KeyU, "U")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyV, new MKey(AKey.KeyV, "V")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyW, new MKey(AKey.KeyW, "W")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyX, new MKey(AKey.KeyX, "X")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyY, new MKey(AKey.KeyY, "Y")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyZ, new MKey(AKey.KeyZ, "Z")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeySemicolon, new MKey(AKey.KeyU, "@")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyPlus, new MKey(AKey.KeyPlus, "*", "~")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyComma, new MKey(AKey.KeyComma, ";")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyMinus, new MKey(AKey.KeyMinus, "_")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyPeriod, new MKey(AKey.KeyPeriod, ":")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeySlash, new MKey(AKey.KeyPound, "'")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyGrave, new MKey(AKey.KeyO, "~")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyLeftBracket, new MKey(AKey.KeyBackslash, "?", "ß")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyPound, new MKey(AKey.KeyAt, "^")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyRightBracket, new MKey(AKey.KeyGrave, "ß")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyApostrophe,
                                                                                                    new MKey(AKey.KeyLeftBracket, "]")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyBackslash,
                                                                                                    new MKey(AKey.KeyBackslash, null, "|")
                                                                                                }
                                                                                            }
                                                                                        },
                                                                                        {
                                                                                            "en",
                                                                                            new Dictionary<AKey, MKey>
                                                                                            {
                                                                                                {
                                                                                                    AKey.Key0, new MKey(AKey.Key0, ")")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key1, new MKey(AKey.Key1, "!")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key2, new MKey(AKey.Key2, "@")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key3, new MKey(AKey.Key3, "#")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key4, new MKey(AKey.Key4, "$")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key5, new MKey(AKey.Key5, "%")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key6, new MKey(AKey.Key6, "^")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key7, new MKey(AKey.Key7, "&")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key8, new MKey(AKey.Key8, "*")
                                                                                                },
                                                                                                {
                                                                                                    AKey.Key9, new MKey(AKey.Key9, "(")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyA, new MKey(AKey.KeyA, "A")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyB, new MKey(AKey.KeyB, "B")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyC, new MKey(AKey.KeyC, "C")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyD, new MKey(AKey.KeyD, "D")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyE, new MKey(AKey.KeyE, "E")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyF, new MKey(AKey.KeyF, "F")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyG, new MKey(AKey.KeyG, "G")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyH, new MKey(AKey.KeyH, "H")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyI, new MKey(AKey.KeyI, "I")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyJ, new MKey(AKey.KeyJ, "J")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyK, new MKey(AKey.KeyK, "K")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyL, new MKey(AKey.KeyL, "L")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyM, new MKey(AKey.KeyM, "M")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyN, new MKey(AKey.KeyN, "N")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyO, new MKey(AKey.KeyO, "O")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyP, new MKey(AKey.KeyP, "P")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyQ, new MKey(AKey.KeyQ, "Q")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyR, new MKey(AKey.KeyR, "R")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyS, new MKey(AKey.KeyS, "S")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyT, new MKey(AKey.KeyT, "T")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyU, new MKey(AKey.KeyU, "U")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyV, new MKey(AKey.KeyV, "V")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyW, new MKey(AKey.KeyW, "W")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyX, new MKey(AKey.KeyX, "X")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyY, new MKey(AKey.KeyY, "Y")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyZ, new MKey(AKey.KeyZ, "Z")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeySemicolon,
                                                                                                    new MKey(AKey.KeySemicolon, ":")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyPlus, new MKey(AKey.KeyEquals, "+")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyComma, new MKey(AKey.KeyComma, "<")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyMinus, new MKey(AKey.KeyMinus, "_")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyPeriod, new MKey(AKey.KeyPeriod, ">")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeySlash, new MKey(AKey.KeySlash, "?")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyGrave, new MKey(AKey.KeyGrave, "~")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyLeftBracket,
                                                                                                    new MKey(AKey.KeyLeftBracket, "{")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyPound, new MKey(AKey.KeyPound, "'")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyRightBracket,
                                                                                                    new MKey(AKey.KeyRightBracket, "}")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyApostrophe,
                                                                                                    new MKey(AKey.KeyApostrophe, "\"")
                                                                                                },
                                                                                                {
                                                                                                    AKey.KeyBackslash,
                                                                                                    new MKey(AKey.KeyBackslash, null, "|")
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    };
        #endregion
    }

    /// <summary>
    ///     Holds the character value for the keyboard overlays.
    ///     Used by the <see cref="KeyMaps.Overlay" /> dictionary.
    /// </summary>
    internal readonly struct MKey
    {
        /// <summary>
        /// The key to send when no modifier text applies. It may differ from the key it is stored
        /// under, for example KeyEquals for KeyPlus in the en overlay. AKey.KeyUnknown marks the
        /// UnmappableChar fallback.
        /// </summary>
        public readonly AKey Default;
        /// <summary>
        /// Text typed instead of a key event when shift is requested, or null when shift has no
        /// text for this key. Double quotes in it are escaped before it is written.
        /// </summary>
        public readonly string? Shift;
        /// <summary>
        /// Text typed instead of a key event when alt is requested, or null when alt has no text.
        /// Alt text is checked before shift text.
        /// </summary>
        public readonly string? Alt;

        /// <summary>
        /// Creates an entry with no modifier text; UnmappableChar is built this way.
        /// </summary>
        public MKey(AKey def)
            : this(def, null, null)
        {}

        /// <summary>
        /// Creates an entry with shift text only; alt is null, so requesting alt falls through to
        /// the shift check.
        /// </summary>
        public MKey(AKey def, string? shift)
            : this(def, shift, null)
        {}

        /// <summary>
        /// Stores all three values as given; null is allowed for either text and means that
        /// modifier does not produce text.
        /// </summary>
        public MKey(AKey def, string? shift, string? alt)
        {
            // The key sent on the non-text path; AKey.KeyUnknown here makes the entry count as
            // unmapped.
            Default = def;
            // Null makes a shift request fall through to the Default key.
            Shift = shift;
            // Null makes an alt request fall through to the shift test and then the Default key.
            Alt = alt;
        }
    }
}
