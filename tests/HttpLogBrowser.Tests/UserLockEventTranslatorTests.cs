using System.Collections.Generic;
using System.Linq;
using EventEngines;
using EvtBaseLibrary;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class UserLockEventTranslatorTests
    {
        static WinEvent Translate(int eventId, out bool translated, params object[] parameters)
        {
            var winEvent = new WinEvent { Source = "UserLock", EventId = eventId };
            winEvent.SetParams(parameters.ToList());
            translated = new UserLockEventTranslator().Translate(winEvent);
            return winEvent;
        }

        static Dictionary<string, object> Named(WinEvent winEvent)
        {
            return winEvent.NamedParams.ToDictionary(x => x.Key, x => x.Value);
        }

        [Fact]
        public void SessionErrorsGetTheirSessionAndComputer()
        {
            bool translated;
            var e813 = Translate(813, out translated, "PC01\\3", "bob", "5", "logon", "PC01/3 failed on pc01");
            Assert.True(translated);
            Assert.Equal(new[] { "Session", "RemoteUser", "ErrorCode", "ErrorStep", "ErrorMessage", "RemoteComputer" }, e813.ParamNames);
            Assert.Equal("PC01/3", e813.NamedParams["Session"]);
            Assert.Equal("%SESSION% failed on %COMPUTER%", e813.NamedParams["ErrorMessage"]);
            Assert.Equal("PC01", e813.NamedParams["RemoteComputer"]);

            var e810 = Translate(810, out translated, "PC02/1", "ann", "7", "PC02/1 lost by PC02");
            Assert.True(translated);
            Assert.Equal(new[] { "Session", "RemoteUser", "ErrorCode", "ErrorMessage", "RemoteComputer" }, e810.ParamNames);
            Assert.Equal("%SESSION% lost by %COMPUTER%", e810.NamedParams["ErrorMessage"]);
            Assert.Equal("PC02", e810.NamedParams["RemoteComputer"]);
        }

        [Fact]
        public void OtherFamiliesRenameAndAddParameters()
        {
            bool translated;
            var e1000 = Translate(1000, out translated, "LOGON", "PC03", "0", "120");
            Assert.False(translated);
            Assert.Equal(new[] { "Command", "Client", "ErrorCode", "BytesCount" }, e1000.ParamNames);

            var e103 = Translate(103, out translated, "PC04", "Failed to customize remote GINA registry on PC04 (Error=5)");
            Assert.Equal(new Dictionary<string, object> {
                { "RemoteComputer", "PC04" }, { "Step", "Failed to customize remote GINA registry on <RemoteComputerAddress> (Error=<Error>)" },
                { "RemoteComputerAddress", "PC04" }, { "Error", "5" } }, Named(e103));

            var e200 = Translate(200, out translated, "Processing command LOGOFF for PC05 Pid: 12 - Tid: 34");
            Assert.Equal(new Dictionary<string, object> {
                { "Message", "Processing command <Command> for <Client>" }, { "Pid", "12" }, { "Tid", "34" }, { "Command", "LOGOFF" }, { "Client", "PC05" } }, Named(e200));

            var e100 = Translate(100, out translated, "Count of Workstation sessions was just updated from 3 to 4.");
            Assert.Equal(new Dictionary<string, object> {
                { "Message", "Count of Workstation sessions was just updated from <OldSessionCount> to <NewSessionCount>." },
                { "OldSessionCount", "3" }, { "NewSessionCount", "4" } }, Named(e100));

            var e201 = Translate(201, out translated, "An event hasn't been inserted in the database. It will be tried again later.\nDatabase connection string: db\nError code: 1\nError message: down\nUser: bob\nWorkstation: PC06\r\n\r\nRemoving false logoff events for session: 9\n");
            Assert.Equal("PC06", e201.NamedParams["Workstation"]);
            Assert.Equal("9", e201.NamedParams["SessionId"]);
            Assert.StartsWith("An event hasn't been inserted in the database. It will be tried again later.\\nDatabase connection string: <Param>", (string)e201.NamedParams["Message"]);

            var e803 = Translate(803, out translated, "PC07/2 idle time");
            Assert.Equal(new Dictionary<string, object> { { "Session", "PC07/2" }, { "LogoffReason", "idle time" } }, Named(e803));

            var e500 = Translate(500, out translated, "db", "1", "down", "bob", "PC08/1\r\n\r\nSession Id: 4\r\nSub session Id: 0\r\nEvent: Logon\r\nTime: t\r\nStatus: ok\r\nSource server: S1\r\nError Id: 2\r\nLast error: e\r\nRetry value: 3");
            Assert.Equal(new Dictionary<string, object> {
                { "ConnectionString", "db" }, { "DbError", "1" }, { "DbErrorMessage", "down" }, { "User", "bob" }, { "Session", "PC08/1" },
                { "SessionId", "4" }, { "SubSessionId", "0" }, { "Event", "Logon" }, { "Time", "t" }, { "Status", "ok" },
                { "SourceServer", "S1" }, { "ErrorId", "2" }, { "LastError", "e" }, { "RetryValue", "3" } }, Named(e500));
        }

        [Fact]
        public void UnknownEventsAndMessagesAreKept()
        {
            bool translated;
            var unknown = Translate(100, out translated, "Something new happened Pid: 1 - Tid: 2");
            Assert.Equal(new Dictionary<string, object> { { "Message", "Something new happened " }, { "Pid", "1" }, { "Tid", "2" } }, Named(unknown));

            var other = new WinEvent { Source = "Other", EventId = 813 };
            other.SetParams(new List<object> { "PC01\\3" });
            Assert.False(new UserLockEventTranslator().Translate(other));
            Assert.Equal(new[] { "Param1" }, other.ParamNames);
        }
    }
}
