/*
 * Normalizes event records from the "UserLock" and "UL2000" sources so that messages differing
 * only in computer names, sessions, codes or timings share one text. Translate checks the source
 * and branches on the event id. It then works on the WinEvent in place: positional parameters are
 * renamed, variable text is cut out by regular expressions through IsMatch, the message is
 * rewritten with placeholders such as <Error> or %COMPUTER%, and each extracted value is added as
 * a named parameter. ChangeParam and RenameParam address slots by index, while AddParam adds by
 * name.
 */
using EvtBaseLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EventEngines
{
    /// <summary>
    /// Translates events from the sources "UserLock" and "UL2000" by renaming, replacing and adding
    /// parameters on the WinEvent in place. Only events 813 and 810 make Translate return true.
    /// Every other handled id is still changed but falls through to false, as does any other event.
    /// </summary>
    public class UserLockEventTranslator : IEventTranslator
    {
        /// <summary>
        /// Return true if 'value' match the expression patern. out the matching ret var with match or null
        /// </summary>
        private bool IsMatch(out Match match, string expression, string value)
        {
            // The Regex is built fresh on every call with default options, so matching is
            // case-sensitive and unanchored unless the pattern itself anchors. Only the first
            // match is kept.
            var regex = new Regex(expression);
            // Regex.Match scans value from its start and returns a Match whose Success is false
            // when nothing is found. Callers read Groups only inside the branch where this method
            // returned true.
            match = regex.Match(value);
            return match.Success;
        }
        /// <summary>
        /// The whole body sits in one try block. A failure in any branch stops the remaining
        /// renames and additions for this event, and changes made before the failure stay on it.
        /// </summary>
        public bool Translate(WinEvent winEvent)
        {
            try
            {
                // The comparison uses ==, so it is ordinal and case-sensitive. A source of
                // "userlock", or "UL2000" with a trailing space, is not handled, and the event is
                // returned unchanged with false.
                if (winEvent.Source == "UserLock" || winEvent.Source == "UL2000")
                {
                    // Event 813 carries the session in Param1 with backslashes and the message in
                    // Param5. This branch rewrites slots 0 to 4 and adds RemoteComputer.
                    if (winEvent.EventId == 813)
                    {
                        // Nothing has been changed on the event yet. A missing key or a failing
                        // ToString here therefore leaves the event untouched when the catch
                        // handles it.
                        var param1 = winEvent.NamedParams["Param1"].ToString();
                        var computerName = param1;
                        if (param1.Contains('\\'))
                        {
                            // The computer is the text before the first backslash. The session is
                            // then stored with slashes, so "PC01\3" gives computer "PC01" and
                            // session "PC01/3". Without a backslash, both the computer and the
                            // session are the whole value.
                            computerName = param1.Remove(param1.IndexOf('\\'));
                            // Replace changes every backslash, not only the first. "PC01\a\3"
                            // becomes "PC01/a/3", while the computer remains "PC01".
                            param1 = param1.Replace('\\', '/');
                        }
                        // The session is replaced before the computer because the computer name is
                        // a prefix of the session. With param1 "PC01/3" and computer "PC01", the
                        // text "PC01/3 failed" becomes "%SESSION% failed". Replacing the computer
                        // first would give "%COMPUTER%/3", and the session would no longer be
                        // found.
                        var param5 = winEvent.NamedParams["Param5"].ToString().ReplaceIgnoreCase(param1, "%SESSION%").ReplaceIgnoreCase(computerName, "%COMPUTER%");
                        // Index 4 is Param5 under its positional slot. It is replaced with the
                        // placeholder text and renamed in one step.
                        winEvent.ChangeParam(4, "ErrorMessage", param5);
                        // The computer name is the part before the first backslash, or the whole
                        // Param1 when it had none.
                        winEvent.AddParam("RemoteComputer", computerName);
                        // Index 0 (Param1) is overwritten with the slash-form session, not kept in
                        // its raw form.
                        winEvent.ChangeParam(0, "Session", param1);
                        // Slots 1 to 3 keep their values. Only their names change, to RemoteUser,
                        // ErrorCode and ErrorStep.
                        winEvent.RenameParam(1, "RemoteUser");
                        winEvent.RenameParam(2, "ErrorCode");
                        winEvent.RenameParam(3, "ErrorStep");
                        // Returning here skips the shared return false at the end of the method.
                        return true;
                    }
                    else if (winEvent.EventId == 810)
                    {
                        // Param1 is read by name and the message at index 3 by position. Both
                        // reads happen before the first ChangeParam, so a failure in either leaves
                        // the event unchanged.
                        var param1 = winEvent.NamedParams["Param1"].ToString();
                        var computerName = param1;
                        // Only '/' is looked for here. An 810 session written with a backslash,
                        // such as "PC01\3", gives a computer equal to the whole text.
                        if (param1.Contains('/'))
                        {
                            // For 810 the session already uses '/', so the computer is the text
                            // before the first slash and param1 is kept as is.
                            computerName = param1.Remove(param1.IndexOf('/'));
                        }
                        // Here the message is read positionally from Params[3], not through
                        // NamedParams. The same replacement order applies: session first, then
                        // computer.
                        var param4 = winEvent.Params[3].ToString().ReplaceIgnoreCase(param1, "%SESSION%").ReplaceIgnoreCase(computerName, "%COMPUTER%");
                        // With Param1 "PC01/3" and text "Logoff of PC01/3 on PC01 failed", index 3
                        // becomes "Logoff of %SESSION% on %COMPUTER% failed".
                        winEvent.ChangeParam(3, "ErrorMessage", param4);
                        winEvent.AddParam("RemoteComputer", computerName);
                        // Unlike 813, the session at index 0 keeps its original value and only
                        // gets the name Session.
                        winEvent.RenameParam(0, "Session");
                        winEvent.RenameParam(1, "RemoteUser");
                        winEvent.RenameParam(2, "ErrorCode");
                        return true;
                    }
                    else if (winEvent.EventId == 1000)
                    {
                        // Parameters are renamed in place. Values and order stay unchanged.
                        winEvent.RenameParam(0, "Command");
                        winEvent.RenameParam(1, "Client");
                        winEvent.RenameParam(2, "ErrorCode");
                        // This branch ends without returning, so the caller receives false even
                        // though the event was renamed.
                        winEvent.RenameParam(3, "BytesCount");
                    }
                    else if (winEvent.EventId == 103)
                    {
                        // Each IsMatch call overwrites match. Group numbers read inside a branch
                        // therefore refer to the pattern of that same branch.
                        Match match;
                        // Param1 holds the computer that is blanked out of the step text at the
                        // end. Param2 holds the step text, which is tested against the patterns
                        // below in order, and the first match wins.
                        var computer = winEvent.NamedParams["Param1"].ToString();
                        var step = winEvent.NamedParams["Param2"].ToString();
                        // The pattern is unanchored and begins mid-word. Any text before "ed to
                        // contact" is accepted, and the trailing '.' matches any character.
                        if (IsMatch(out match, @"ed to contact the computer ([\S]+) with Windows protocols\r\n([\S]+) ([\w\W]+).", step))
                        {
                            // The template is a verbatim string, so "\n" stays as the two
                            // characters backslash and n. The pattern above required a real CR LF.
                            step = @"Failed to contact the computer <RemoteComputerAddress> with Windows protocols\n<Error> <ErrorMessage>.";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            winEvent.AddParam("Error", match.Groups[2].Value);
                            // Group 3 is greedy over all characters, line breaks included, and
                            // leaves one character for the final '.'. With "5 Access is denied."
                            // after the line break, Error is "5" and ErrorMessage is "Access is
                            // denied".
                            winEvent.AddParam("ErrorMessage", match.Groups[3].Value);
                        }
                        else if (IsMatch(out match, @"Failed to open the WinLogon key on ([\S]+) registry \(Error=([\S]+)\)\r\n([\S]+) ([\w\W]+).", step))
                        {
                            // The template keeps "\(" and "\)" as literal characters, since this
                            // verbatim string is not parsed as a pattern.
                            step = @"Failed to open the WinLogon key on <RemoteComputerAddress> registry \(Error=<Error>\)\n<Error> <ErrorMessage>.";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            // Error takes the code inside "(Error=...)" from group 2, so
                            // "Error=53" stores "53".
                            winEvent.AddParam("Error", match.Groups[2].Value);
                            // Group 3 (the word after the line break) is skipped, and group 4
                            // becomes ErrorMessage. Error comes from the "(Error=...)" value
                            // instead.
                            winEvent.AddParam("ErrorMessage", match.Groups[4].Value);
                        }
                        else if (IsMatch(out match, "Failed to start the UserLock agent service on ([\\S]+)\\r\\n([\\S]+) ([\\w\\W]+)", step))
                        {
                            // This pattern is a regular string, so "\\S" and "\\r\\n" reach the
                            // regex engine as \S and \r\n. It has no trailing '.', so group 3
                            // keeps the rest of the text in full.
                            step = @"Failed to start the UserLock agent service on <RemoteComputerAddress>\n<Error> <ErrorMessage>";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            winEvent.AddParam("Error", match.Groups[2].Value);
                            winEvent.AddParam("ErrorMessage", match.Groups[3].Value);
                        }
                        else if (IsMatch(out match, @"Failed to customize remote GINA registry on ([\S]+) \(Error=([\S]+)\)", step))
                        {
                            // The whole step is replaced by the template, so any text after
                            // "(Error=...)" in the original step is not kept. Only
                            // RemoteComputerAddress and Error are added.
                            step = @"Failed to customize remote GINA registry on <RemoteComputerAddress> (Error=<Error>)";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            winEvent.AddParam("Error", match.Groups[2].Value);
                        }
                        else if (IsMatch(out match, @"Unble to get the Windows version of ([\S]+)\nError: ([\S]+)\r\n([\S]+) ([\w\W]+).", step))
                        {
                            // The pattern expects a bare "\n" after the computer and "\r\n" before
                            // the last line. A step that uses "\r\n" in the first place does not
                            // match this branch.
                            step = @"Unble to get the Windows version of <RemoteComputerAddress>\nError: <Error>\n<Error> <ErrorMessage>.";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            // The captured code gets a "0x" prefix, so "5" is stored as "0x5".
                            // Branches without the prefix store the value as captured.
                            winEvent.AddParam("Error", $"0x{match.Groups[2].Value}");
                            // Group 3, the word after the line break, is not stored. ErrorMessage
                            // comes from group 4.
                            winEvent.AddParam("ErrorMessage", match.Groups[4].Value);
                        }
                        else if (IsMatch(out match, @"Failed to connect to ([\S]+) registry \(Error=([\S]+)\)\r\n([\S]+) ([\w\W]+).", step))
                        {
                            step = @"Failed to connect to <RemoteComputerAddress> registry (Error=<Error>)\n<Error> <ErrorMessage>.";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            winEvent.AddParam("Error", match.Groups[2].Value);
                            // As in the WinLogon branch, Error comes from the "(Error=...)" value
                            // and ErrorMessage from group 4.
                            winEvent.AddParam("ErrorMessage", match.Groups[4].Value);
                        }
                        else if (IsMatch(out match, @"le to connect to the SC manager of ([\S]+)\r\n([\S]+) ([\w\W]+)", step))
                        {
                            // The pattern begins at "le to connect", so any leading word ending in
                            // those letters is accepted. The stored template always begins with
                            // "Failed to connect".
                            step = @"Failed to connect to the SC manager of <RemoteComputerAddress>\n<Error> <ErrorMessage>";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            // Here the first word after the line break is the code and gets the
                            // "0x" prefix. "6 The handle is invalid" gives Error "0x6" and
                            // ErrorMessage "The handle is invalid".
                            winEvent.AddParam("Error", $"0x{match.Groups[2].Value}");
                            winEvent.AddParam("ErrorMessage", match.Groups[3].Value);
                        }
                        else if (IsMatch(out match, @"Unable to create the UserLock agent service on ([\S]+)\r\n([\S]+) ([\w\W]+).", step))
                        {
                            step = @"Unable to create the UserLock agent service on <RemoteComputerAddress>\n<Error> <ErrorMessage>.";
                            winEvent.AddParam("RemoteComputerAddress", match.Groups[1].Value);
                            // The same "0x" prefix applies, so "1073 The specified service already
                            // exists" stores Error "0x1073".
                            winEvent.AddParam("Error", $"0x{match.Groups[2].Value}");
                            winEvent.AddParam("ErrorMessage", match.Groups[3].Value);
                        }

                        // This runs after any template substitution, so it also strips the
                        // computer from step text that matched no pattern. An empty or null
                        // computer is skipped, because replacing an empty string is not
                        // meaningful.
                        if (!string.IsNullOrEmpty(computer))
                        {
                            //remove computer from message
                            step = step.ReplaceIgnoreCase(computer, "%COMPUTER%");
                        }
                        // Index 1 is rewritten before index 0 is renamed, so each call addresses
                        // the slot that still holds the original Param2 or Param1.
                        winEvent.ChangeParam(1, "Step", step);
                        // The computer value from Param1 stays at index 0. Only its name becomes
                        // RemoteComputer, and the computer text inside Step has already been
                        // replaced by %COMPUTER%.
                        winEvent.RenameParam(0, "RemoteComputer");
                    }
                    else if (winEvent.EventId == 100 || winEvent.EventId == 200 || winEvent.EventId == 201)
                    {
                        // Events 100, 200 and 201 all carry their whole text in the first
                        // parameter.
                        var message = winEvent.Params[0].ToString();
                        Match match;
                        // Pid/Tid are split off only when the source is "UserLock". UL2000
                        // messages keep their raw text. Group 1 is greedy, so the message ends
                        // before the last "Pid: " in the text.
                        if (winEvent.Source == "UserLock" && IsMatch(out match, @"([\w\W]+)Pid: ([0-9]+) - Tid: ([0-9]+)", message))
                        {
                            // tid is kept in a local because it is used again below to replace its
                            // occurrences in the message.
                            var tid = match.Groups[3].Value;
                            winEvent.AddParam("Pid", match.Groups[2].Value);
                            winEvent.AddParam("Tid", tid);
                            // The message keeps everything before "Pid: ", including separators,
                            // and text after the Tid digits is dropped. "Started Pid: 12 - Tid:
                            // 34" gives message "Started " with a trailing space, Pid "12" and Tid
                            // "34".
                            message = match.Groups[1].Value;
                            // Every occurrence of the thread id's digits in the remaining message
                            // becomes "<Tid>", wherever they appear.
                            message = message.Replace(tid, "<Tid>");
                        }
                        // The event id is tested again to choose a pattern set. For 200, the
                        // message is checked against the list below in order, and the first match
                        // fixes the template.
                        if (winEvent.EventId == 200)
                        {
                            // The time is captured as digits and dots only. "Configuration file
                            // saved in 0.25 s" stores Time "0.25".
                            if (IsMatch(out match, @"Configuration file saved in ([0-9.]+) s", message))
                            {
                                message = "Configuration file saved in <Time> s";
                                winEvent.AddParam("Time", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"The command ([\S]+) for ([\S]+) was processed in ([0-9.]+) s", message))
                            {
                                // ([\S]+) stops at whitespace. A command name with a space, such
                                // as "Logon validation", does not match here and reaches the next
                                // branch.
                                message = "The command <Command> for <Client> was processed in <Time> s";
                                winEvent.AddParam("Command", match.Groups[1].Value);
                                winEvent.AddParam("Client", match.Groups[2].Value);
                                winEvent.AddParam("Time", match.Groups[3].Value);
                            }
                            else if (IsMatch(out match, @"The command Logon validation for ([\S]+) was processed in ([0-9.]+) s", message))
                            {
                                message = "The command <Command> for <Client> was processed in <Time> s";
                                // The command is a fixed text, not a captured one. This branch
                                // yields the same template as the previous one, with Command
                                // "AGENT LOGON".
                                winEvent.AddParam("Command", "AGENT LOGON");
                                winEvent.AddParam("Client", match.Groups[1].Value);
                                winEvent.AddParam("Time", match.Groups[2].Value);
                            }
                            else if (IsMatch(out match, @"Processing command ([\S]+) for ([\S]+)", message))
                            {
                                // Unlike the two timing branches, no Time parameter is added here.
                                message = "Processing command <Command> for <Client>";
                                winEvent.AddParam("Command", match.Groups[1].Value);
                                winEvent.AddParam("Client", match.Groups[2].Value);
                            }
                            else if (IsMatch(out match, @"New connection from machine ([\S]+)", message))
                            {
                                message = "New connection from machine <Client>";
                                winEvent.AddParam("Client", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"New connection from user ([\S]+)", message))
                            {
                                // Machine and user connections both store their token under
                                // Client. Only the template wording tells them apart.
                                message = "New connection from user <Client>";
                                winEvent.AddParam("Client", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"The computer name of the client named pipe is ([\S]+)", message))
                            {
                                message = "The computer name of the client named pipe is <ClientAddress>";
                                // The token after "named pipe is" is stored as ClientAddress, not
                                // as Client.
                                winEvent.AddParam("ClientAddress", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"The user ([\w\W]+) was unable to logoff its previous session ([\S]+) because the computer was not available. The user should power on the concerned computer in order to logon again.", message))
                            {
                                message = "The user <Account> was unable to logoff its previous session <Session> because the computer was not available. The user should power on the concerned computer in order to logon again.";
                                // Account uses [\w\W]+, so names with spaces are accepted. Being
                                // greedy, it ends before the last " was unable to logoff its
                                // previous session " in the text.
                                winEvent.AddParam("Account", match.Groups[1].Value);
                                winEvent.AddParam("Session", match.Groups[2].Value);
                            }
                        }
                        else if (winEvent.EventId == 100)
                        {
                            // lStep uses "[\w\W]+", which may contain commas and newlines. It
                            // extends up to the last ", user = " in the message.
                            if (IsMatch(out match, @"Error ([\S]+) in LogoffLockSession \(\) called by LogOffMySession \(\), lStep = ([\w\W]+), user = ([\S]+), session = ([\S]+)", message))
                            {
                                // The escaped "\(\)" is stored literally in the template, because
                                // this is a verbatim string, not a pattern.
                                message = @"Error <Error> in LogoffLockSession \(\) called by LogOffMySession \(\), lStep = <Step>, user = <User>, session = <Session>";
                                // step holds the lStep text. It is replaced below by the first
                                // matching template and is stored as captured when none matches.
                                var step = match.Groups[2].Value;
                                // computer stays null unless a step pattern captures it. A null
                                // value triggers the session fallback further down.
                                string computer = null;
                                Match localMatch;
                                // The pattern requires two literal backslashes before the name, so
                                // "on \\PC01" captures "PC01". The greedy group runs to the end of
                                // the step.
                                if (IsMatch(out localMatch, @"KO: Failed to start the launcher service on \\\\([\w\W]+)", step))
                                {
                                    step = @"KO: Failed to start the launcher service on <ComputerName>";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"KO: The launcher service on \\\\([\w\W]+) returned an error code", step))
                                {
                                    // The greedy group still has to leave room for " returned an
                                    // error code". "on \\PC01 returned an error code" therefore
                                    // gives computer "PC01".
                                    step = @"KO: The launcher service on <ComputerName> returned an error code";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"Failed to contact the computer ([\w\W]+) with Windows protocols", step))
                                {
                                    // This form has no backslashes before the computer name,
                                    // unlike the launcher branches.
                                    step = @"Failed to contact the computer <ComputerName> with Windows protocols";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"An operation is already started for the following session please retry later\nSession: ([\w\W]+)", step))
                                {
                                    // The session is not extracted here, so the computer falls
                                    // back to the one parsed from the outer session group.
                                    step = "An operation is already started for the following session please retry later\nSession: <Session>";
                                }
                                else if (IsMatch(out localMatch, @"KO: Unble to get the Windows version of \\\\([\w\W]+)\nError: ([\w\W]+)", step))
                                {
                                    // This template is a regular string, so "\\<" yields one
                                    // backslash and "\n" a real line break.
                                    step = "KO: Unble to get the Windows version of \\<RemoteComputer>\nError: <Error>";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"Unable to connect to the SC manager of \\\\([\w\W]+)", step))
                                {
                                    step = @"Unable to connect to the SC manager of \<RemoteComputer>";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"KO: Failed to connect to ([\w\W]+) registry \(Error=([\w\W]+)\)", step))
                                {
                                    // Group 1 is greedy, so it ends before the last " registry
                                    // (Error=" in the step.
                                    step = @"KO: Failed to connect to <RemoteComputer> registry (Error=<Error>)";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"KO: Unable to copy the session agent file on \\\\([\S]+)", step))
                                {
                                    // [\S]+ stops at the first whitespace, so only the first token
                                    // after the backslashes becomes the computer.
                                    step = @"KO: Unable to copy the session agent file on \<RemoteComputer>";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"KO: Unable to get the system path on \\\\([\S]+)", step))
                                {
                                    step = @"KO: Unable to get the system path on \<RemoteComputer>";
                                    computer = localMatch.Groups[1].Value;
                                }
                                else if (IsMatch(out localMatch, @"Unable to create the launcher service \\\\([\S]+)", step))
                                {
                                    step = @"Unable to create the launcher service \<RemoteComputer>";
                                    computer = localMatch.Groups[1].Value;
                                }

                                // Group 1 is the outer "Error ..." code, which is separate from
                                // any error inside the step text.
                                winEvent.AddParam("Error", match.Groups[1].Value);
                                // Step holds the template when one matched, and otherwise the raw
                                // lStep text. The outer message refers to it as <Step> in either
                                // case.
                                winEvent.AddParam("Step", step);
                                // User and Session are single non-space tokens. "user = alice,
                                // session = PC01/3" gives "alice" and "PC01/3", because the user
                                // group backtracks to leave ", session" for the pattern.
                                winEvent.AddParam("User", match.Groups[3].Value);
                                winEvent.AddParam("Session", match.Groups[4].Value);
                               
                                // When no step pattern yields a computer, it is taken from the
                                // session before the first '/'. "PC01/3" gives "PC01", and a
                                // session without '/' yields itself whole.
                                if (string.IsNullOrEmpty(computer))
                                {
                                    computer = match.Groups[4].Value.Split('/')[0];
                                }
                                // RemoteComputer is added only when non-empty, so an empty session
                                // group leaves it out.
                                if (!string.IsNullOrEmpty(computer))
                                {
                                    winEvent.AddParam("RemoteComputer", computer);
                                }
                            }
                            else if (IsMatch(out match, @"Invalid user account in a logon notification from the computer ([\w\W]+) \(Invalid account\)", message))
                            {
                                // The captured text is stored as Session, and RemoteComputer is
                                // derived from it below.
                                message = "Invalid user account in a logon notification from the computer <Session> (Invalid account)";
                                string computerName = null;
                                string session = match.Groups[1].Value;
                                winEvent.AddParam("Session", session);
                                // computerName is always null at this point, so RemoteComputer is
                                // always derived from the session text before '/'.
                                if (string.IsNullOrEmpty(computerName))
                                {
                                    computerName = session.Split('/')[0];
                                }
                                if (!string.IsNullOrEmpty(computerName))
                                {
                                    winEvent.AddParam("RemoteComputer", computerName);
                                }
                            }
                            else if (IsMatch(out match, @"Invalid user account in a logon notification from the computer ([\S]+) \(([\S]+)\)", message))
                            {
                                // This branch is reached only when the message lacks " (Invalid
                                // account)" after the computer. The token is stored as
                                // RemoteComputer without being split at '/'.
                                message = @"Invalid user account in a logon notification from the computer <Session> (<Sid>)";
                                winEvent.AddParam("RemoteComputer", match.Groups[1].Value);
                                winEvent.AddParam("Sid", match.Groups[2].Value);

                            }
                            else if (IsMatch(out match, @"Unable to resolve account in an interactive notification: computer = ([\S]+), SID = ([\S]+)", message))
                            {
                                message = @"Unable to resolve account in an interactive notification: computer = <Session>, SID = <Sid>";
                                // Here the computer token is stored under Session, and no
                                // RemoteComputer is added.
                                winEvent.AddParam("Session", match.Groups[1].Value);
                                winEvent.AddParam("Sid", match.Groups[2].Value);
                            }
                            else if (IsMatch(out match, @"Unable to resolve the following SID: ([\S]+)\r\nError code: ([\S]+)\r\nSID is valid: ([\S]+)", message))
                            {
                                // The doubled backslashes make the template hold the two
                                // characters backslash and n. That is the same text a verbatim
                                // "\n" gives in the other templates.
                                message = "Unable to resolve the following SID: <Sid>\\nError code: <Error>\\nSID is valid: <IsSidValid>";
                                winEvent.AddParam("Sid", match.Groups[1].Value);
                                winEvent.AddParam("Error", match.Groups[2].Value);
                                winEvent.AddParam("IsSidValid", match.Groups[3].Value);
                            }
                            else if (IsMatch(out match, @"The following user account is not valid the interactive logon event will be ignored: ([\S]*)\nSource computer: ([\S]+)\nPipe account: ([\S]+)\nSession: ([\S]+)", message))
                            {
                                message = "The following user account is not valid the interactive logon event will be ignored: <Account>\\nSource computer: <RemoteComputer>\\nPipe account: <Account>\\nSession: <Session>";
                                // Group 1 uses '*', so an empty account before the line break
                                // still matches, and Account is then added as an empty string.
                                winEvent.AddParam("Account", match.Groups[1].Value);
                                winEvent.AddParam("RemoteComputer", match.Groups[2].Value);
                                winEvent.AddParam("PipeAccount", match.Groups[3].Value);
                                winEvent.AddParam("Session", match.Groups[4].Value);
                            }
                            else if (IsMatch(out match, @"Count of Workstation sessions was just updated from ([0-9]+) to ([0-9]+).", message))
                            {
                                message = "Count of Workstation sessions was just updated from <OldSessionCount> to <NewSessionCount>.";
                                // "Count of Workstation sessions was just updated from 3 to 4."
                                // adds OldSessionCount "3" and NewSessionCount "4".
                                winEvent.AddParam("OldSessionCount", match.Groups[1].Value);
                                winEvent.AddParam("NewSessionCount", match.Groups[2].Value);
                            }
                            else if (IsMatch(out match, @"Unable to get an AD search handle: ([\S]+)", message))
                            {
                                message = "Unable to get an AD search handle: <Error>";
                                // Error is the first non-space token after the colon. Any text
                                // after it is dropped, because the template replaces the whole
                                // message.
                                winEvent.AddParam("Error", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"Unable to initialize the AD name translator with the global catalog! Error: ([\S]+)", message))
                            {
                                message = "Unable to initialize the AD name translator with the global catalog! Error: <Error>";
                                winEvent.AddParam("Error", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"Unable to get the directory search instance! Error: ([\S]+)", message))
                            {
                                message = "Unable to get the directory search instance! Error: <Error>";
                                winEvent.AddParam("Error", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"Incomplete computer list retrieved from the AD. ([0-9]+) computers are missing!", message))
                            {
                                message = "Incomplete computer list retrieved from the AD. <MissingComputers> computers are missing!";
                                // "Incomplete computer list retrieved from the AD. 12 computers
                                // are missing!" stores MissingComputers "12".
                                winEvent.AddParam("MissingComputers", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"Unable to get the members of the group ([\w\W]+)!\nError code: ([\S]+)\nError message: ([\w\W]+).", message))
                            {
                                message = "Unable to get the members of the group <Group>!\\nError code: <Error>\\nError message: <ErrorMessage>.";
                                // The group name is greedy and may contain spaces or '!'. It ends
                                // before the last "!\nError code: " in the message.
                                winEvent.AddParam("Group", match.Groups[1].Value);
                                winEvent.AddParam("Error", match.Groups[2].Value);
                                winEvent.AddParam("ErrorMessage", match.Groups[3].Value);
                            }
                            else if (IsMatch(out match, @"Failed to insert a status in the database with the following connection string: ""([\w\W]+)""\n\nError code: ([\w\W]*)\nError message: ([\w\W]+)\nUser: ([\w\W]+)\nDetails: \r\n\r\nStatus: ([\w\W]+)\r\nTriggers: ([\w\W]+)\r\nSession Id: ([\w\W]*)\r\nEvent: ([\w\W]+)\r\nTime: ([\w\W]+)\r\nRetry value: ([\w\W]+)\n", message))
                            {
                                // Group 2 uses '*', so an empty error code still matches and
                                // DbError may be empty. The template shows that line without a
                                // placeholder.
                                message = @"Failed to insert a status in the database with the following connection string: <Param>\n\nError code: \nError message: <Param>\nUser: <Param>\nDetails: \r\n\r\nStatus: <Param>\r\nTriggers: <Param>\r\nSession Id: <Param>\r\nEvent: <Param>\r\nTime: <Param>\r\nRetry value: <Param>\n";
                                // The connection string is captured without its surrounding double
                                // quotes. The ten groups map onto the added parameters in label
                                // order.
                                winEvent.AddParam("ConnectionString", match.Groups[1].Value);
                                winEvent.AddParam("DbError", match.Groups[2].Value);
                                winEvent.AddParam("DbErrorMessage", match.Groups[3].Value);
                                winEvent.AddParam("User", match.Groups[4].Value);
                                winEvent.AddParam("Status", match.Groups[5].Value);
                                winEvent.AddParam("Triggers", match.Groups[6].Value);
                                winEvent.AddParam("SessionId", match.Groups[7].Value);
                                winEvent.AddParam("Event", match.Groups[8].Value);
                                winEvent.AddParam("Time", match.Groups[9].Value);
                                winEvent.AddParam("RetryValue", match.Groups[10].Value);
                            }
                            else if (IsMatch(out match, @"Unable to get the members of the OU: ([\w\W]+)!\nError code: ([\w\W]+)\nError message: ([\w\W]*)\n", message))
                            {
                                message = @"Unable to get the members of the OU: <Param>!\nError code: <Param>\nError message: <Param>\r\n\n";
                                // ErrorMessage uses '*' and may be empty. Because the groups are
                                // greedy, the OU name ends before the last "!\nError code: ".
                                winEvent.AddParam("OU", match.Groups[1].Value);
                                winEvent.AddParam("Error", match.Groups[2].Value);
                                winEvent.AddParam("ErrorMessage", match.Groups[3].Value);
                            }
                            else if (IsMatch(out match, @"Unable to get the computer list from the domain controller \nError code: ([\w\W]+)\n", message))
                            {
                                // The pattern has a space before the line break after "domain
                                // controller", so a message without that space does not match this
                                // branch.
                                message = @"Unable to get the computer list from the domain controller \nError code: <Param>\n";
                                winEvent.AddParam("Error", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"Unable to get the computer list from the Global catalog for the OU ([\w\W]+).Error code: ([\w\W]+)\n", message))
                            {
                                message = @"Unable to get the computer list from the Global catalog for the OU <Param>.Error code: <Param>\n";
                                // The '.' before "Error code" is unescaped and matches any one
                                // character. "for the OU Sales.Error code: 5\n" gives OU "Sales"
                                // and Error "5".
                                winEvent.AddParam("OU", match.Groups[1].Value);
                                winEvent.AddParam("Error", match.Groups[2].Value);

                            }
                            else if (IsMatch(out match, @"Unable to find a domain controller for the domain ([\w\W]+)\n", message))
                            {
                                message = @"Unable to find a domain controller for the domain <Param>\n";
                                // The domain name is added under the parameter name OU.
                                winEvent.AddParam("OU", match.Groups[1].Value);
                            }
                            else if (IsMatch(out match, @"Session ""([\w\W]+)"" was deleted from ""([\w\W]+)"" user data because it does not exist anymore.\n", message))
                            {
                                message = @"Session ""<Param>"" was deleted from ""<Param>"" user data because it does not exist anymore.\n";
                                // Both values come from between the double quotes. The first
                                // quoted value is stored as Session and the second as SID.
                                winEvent.AddParam("Session", match.Groups[1].Value);
                                winEvent.AddParam("SID", match.Groups[2].Value);
                            }
                        }
                        else if (winEvent.EventId == 201)
                        {
                            // This variant escapes the dots and requires an empty "Error Id:" line
                            // with no trailing newline. The next pattern instead requires a
                            // non-empty Error Id, a space before the line break after Time, and a
                            // final "\n". Their order decides which group numbers apply.
                            if (IsMatch(out match, @"An event hasn't been inserted in the database\. It will be tried again later\.\nDatabase connection string: ([\w\W]+)\nError code: ([\w\W]*)\nError message: ([\w\W]+)\nUser: ([\w\W]+)\nWorkstation: ([\w\W]+)\r\n\r\nSession Id: ([\w\W]+)\r\nSub session Id: ([\w\W]+)\r\nEvent: ([\w\W]+)\r\nTime: ([\w\W]+)\r\nStatus: ([\w\W]+)\r\nSource server: \r\nError Id: \r\nLast error: ([\w\W]+)\r\nRetry value: ([\w\W]+)", message))
                            {
                                // The template keeps "Source server: " and "Error Id: " empty, as
                                // the pattern required them to be.
                                message = @"An event hasn't been inserted in the database. It will be tried again later.\nDatabase connection string: <Param>\nError code: <Param>\nError message: <Param>\nUser: <Param>\nWorkstation: <Param>\r\n\r\nSession Id: <Param>\r\nSub session Id: <Param>\r\nEvent: <Param>\r\nTime: <Param>\r\nStatus: <Param>\r\nSource server: \r\nError Id: \r\nLast error: <Param>\r\nRetry value: <Param>";
                                winEvent.AddParam("ConnectionString", match.Groups[1].Value);
                                winEvent.AddParam("DbError", match.Groups[2].Value);
                                winEvent.AddParam("DbErrorMessage", match.Groups[3].Value);
                                winEvent.AddParam("User", match.Groups[4].Value);
                                // Group 5 is the Workstation line and is stored as Session.
                                winEvent.AddParam("Session", match.Groups[5].Value);
                                winEvent.AddParam("SessionId", match.Groups[6].Value);
                                winEvent.AddParam("SubSessionId", match.Groups[7].Value);
                                winEvent.AddParam("Event", match.Groups[8].Value);
                                winEvent.AddParam("Time", match.Groups[9].Value);
                                winEvent.AddParam("Status", match.Groups[10].Value);
                                winEvent.AddParam("LastError", match.Groups[11].Value);
                                winEvent.AddParam("RetryValue", match.Groups[12].Value);
                            }
                            else if (IsMatch(out match, @"An event hasn't been inserted in the database. It will be tried again later.\nDatabase connection string: ([\w\W]+)\nError code: ([\w\W]*)\nError message: ([\w\W]+)\nUser: ([\w\W]+)\nWorkstation: ([\w\W]+)\r\n\r\nSession Id: ([\w\W]+)\r\nSub session Id: ([\w\W]+)\r\nEvent: ([\w\W]+)\r\nTime: ([\w\W]+) \r\nStatus: ([\w\W]+)\r\nSource server: \r\nError Id: ([\w\W]+)\r\nLast error: ([\w\W]+)\r\nRetry value: ([\w\W]+)\n", message))
                            {
                                message = "An event hasn't been inserted in the database. It will be tried again later.\\nDatabase connection string: <Param>\\nError code: \\nError message: <Param>\\nUser: <Param>\\nWorkstation: <Param>\\r\\n\\r\\nSession Id: <Param>\\r\\nSub session Id: <Param>\\r\\nEvent: <Param>\\r\\nTime: <Param> \\r\\nStatus: <Param>\\r\\nSource server: \\r\\nError Id: <Param>\\r\\nLast error: <Param>\\r\\nRetry value: <Param>\\n";
                                // Groups are read by index. Adding a group earlier in either
                                // pattern would renumber every later group.
                                winEvent.AddParam("ConnectionString", match.Groups[1].Value);
                                winEvent.AddParam("DbError", match.Groups[2].Value);
                                winEvent.AddParam("DbErrorMessage", match.Groups[3].Value);
                                winEvent.AddParam("User", match.Groups[4].Value);
                                winEvent.AddParam("Session", match.Groups[5].Value);
                                winEvent.AddParam("SessionId", match.Groups[6].Value);
                                winEvent.AddParam("SubSessionId", match.Groups[7].Value);
                                winEvent.AddParam("Event", match.Groups[8].Value);
                                winEvent.AddParam("Time", match.Groups[9].Value);
                                winEvent.AddParam("Status", match.Groups[10].Value);
                                winEvent.AddParam("LastError", match.Groups[11].Value);
                                winEvent.AddParam("RetryValue", match.Groups[12].Value);
                            }
                            else if (IsMatch(out match, @"A status event hasn't been inserted in the database. It will be tried again later.\nDatabase connection string: ([\w\W]+)\nError code: ([\w\W]*)\nError message: ([\w\W]+)\nUser: ([\w\W]+)\nDetails: \r\n\r\nStatus: ([\w\W]+)\r\nTriggers: ([\w\W]+)\r\nSession Id: ([\w\W]+)\r\nEvent: ([\w\W]+)\r\nTime: ([\w\W]+)\r\nRetry value: ([\w\W]+)\n", message))
                            {
                                // Status events carry a Details section instead of a Workstation
                                // line. No Session parameter is added, and groups 5 to 10 go to
                                // Status through RetryValue.
                                message = "A status event hasn't been inserted in the database. It will be tried again later.\\nDatabase connection string: <Param>\\nError code: \\nError message: <Param>\\nUser: <Param>\\nDetails: \\r\\n\\r\\nStatus: <Param>\\r\\nTriggers: <Param>\\r\\nSession Id: <Param>\\r\\nEvent: <Param>\\r\\nTime: <Param>\\r\\nRetry value: <Param>\\n";
                                winEvent.AddParam("ConnectionString", match.Groups[1].Value);
                                winEvent.AddParam("DbError", match.Groups[2].Value);
                                winEvent.AddParam("DbErrorMessage", match.Groups[3].Value);
                                winEvent.AddParam("User", match.Groups[4].Value);
                                winEvent.AddParam("Status", match.Groups[5].Value);
                                winEvent.AddParam("Triggers", match.Groups[6].Value);
                                winEvent.AddParam("SessionId", match.Groups[7].Value);
                                winEvent.AddParam("Event", match.Groups[8].Value);
                                winEvent.AddParam("Time", match.Groups[9].Value);
                                winEvent.AddParam("RetryValue", match.Groups[10].Value);
                            }
                            else if (IsMatch(out match, @"An event hasn't been inserted in the database. It will be tried again later.\nDatabase connection string: ([\w\W]+)\nError code: ([\w\W]*)\nError message: ([\w\W]+)\nUser: ([\w\W]+)\nWorkstation: ([\w\W]+)\r\n\r\nRemoving false logoff events for session: ([\w\W]+)\n", message))
                            {
                                message = "An event hasn't been inserted in the database. It will be tried again later.\\nDatabase connection string: <Param>\\nError code: <Param>\\nError message: <Param>\\nUser: <Param>\\nWorkstation: <Param>\\r\\n\\r\\nRemoving false logoff events for session: <Param>\\n";
                                winEvent.AddParam("ConnectionString", match.Groups[1].Value);
                                winEvent.AddParam("DbError", match.Groups[2].Value);
                                winEvent.AddParam("DbErrorMessage", match.Groups[3].Value);
                                winEvent.AddParam("User", match.Groups[4].Value);
                                // This form stores the Workstation line under its own name. The
                                // two event variants above store it as Session.
                                winEvent.AddParam("Workstation", match.Groups[5].Value);
                                // The session named after "Removing false logoff events for
                                // session: " is added as SessionId.
                                winEvent.AddParam("SessionId", match.Groups[6].Value);
                            }
                        }
                        // Index 0 receives the templated message when a pattern matched. Otherwise
                        // it receives the raw text, with Pid/Tid removed where that applied.
                        winEvent.ChangeParam(0, "Message", message);
                    }
                    else if (winEvent.EventId == 803)
                    {
                        // The session is anchored at the start: non-space text, '/', then digits
                        // (for example "PC01/3"). The rest after one space is the logoff reason
                        // and may be empty. With no match, nothing is changed.
                        var regex = new Regex(@"^(\S+/[0-9]+) ([\W\w]*)");
                        // Params[0] must exist. If it does not, the exception is caught and the
                        // event is left unchanged.
                        var match = regex.Match(winEvent.Params[0].ToString());
                        if (match.Success)
                        {
                            // "PC01/3 User logged off" gives Session "PC01/3" and LogoffReason
                            // "User logged off". The greedy \S+ backtracks to a '/' that is
                            // followed by digits and a space.
                            winEvent.ChangeParam(0, "Session", match.Groups[1].Value);
                            winEvent.AddParam("LogoffReason", match.Groups[2].Value);
                        }
                    }
                    else if (winEvent.EventId == 500)
                    {
                        Match match;
                        // Params[4] carries the detail block. Every group uses '*', so empty
                        // fields still match, provided all labels and "\r\n" separators are
                        // present in this order.
                        if (IsMatch(out match, @"([\W\w]*)\r\n\r\nSession Id: ([\W\w]*)\r\nSub session Id: ([\W\w]*)\r\nEvent: ([\W\w]*)\r\nTime: ([\W\w]*)\r\nStatus: ([\W\w]*)\r\nSource server: ([\W\w]*)\r\nError Id: ([\W\w]*)\r\nLast error: ([\W\w]*)\r\nRetry value: ([\W\w]*)", winEvent.Params[4].ToString()))
                        {
                            // Indexes 0–3 are only renamed and keep their values. Index 4 is
                            // replaced by the text before the first blank line.
                            winEvent.RenameParam(0, "ConnectionString");
                            winEvent.RenameParam(1, "DbError");
                            winEvent.RenameParam(2, "DbErrorMessage");
                            winEvent.RenameParam(3, "User");
                            // Group 1 is greedy, so it ends before the last "\r\n\r\nSession Id: "
                            // in the text.
                            winEvent.ChangeParam(4, "Session", match.Groups[1].Value);
                            winEvent.AddParam("SessionId", match.Groups[2].Value);
                            winEvent.AddParam("SubSessionId", match.Groups[3].Value);
                            winEvent.AddParam("Event", match.Groups[4].Value);
                            winEvent.AddParam("Time", match.Groups[5].Value);
                            winEvent.AddParam("Status", match.Groups[6].Value);
                            winEvent.AddParam("SourceServer", match.Groups[7].Value);
                            winEvent.AddParam("ErrorId", match.Groups[8].Value);
                            winEvent.AddParam("LastError", match.Groups[9].Value);
                            winEvent.AddParam("RetryValue", match.Groups[10].Value);
                        }
                        else if (IsMatch(out match, @"([\W\w]*)\r\n\r\nRemoving false logoff events for session: ([\W\w]*)", winEvent.Params[4].ToString()))
                        {
                            // This branch is tried only when the full status block did not match.
                            // Group 1 ends before the last "\r\n\r\nRemoving false logoff events
                            // for session: ".
                            winEvent.ChangeParam(4, "Session", match.Groups[1].Value);
                            winEvent.AddParam("SessionId", match.Groups[2].Value);
                            // A boolean is stored here, not a string, to mark the false-logoff
                            // removal form.
                            winEvent.AddParam("RemoveFalseLogoff", true);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception, such as a missing "Param1" key or a Params index out of range, is
                // traced and swallowed. The event may then be left partly changed, and the method
                // returns false.
                TraceEx.WriteLine(exp);
            }
            // Reached for every event except a completed 813 or 810.
            return false;
        }
    }
}
