/*
 * Tests run WorkRegKey, WorkReg and RegKeyUtil against the real current-user registry, where
 * opened keys sit under HKEY_CURRENT_USER\SOFTWARE. Each class takes fresh GUID-based names, and
 * since xUnit builds a new instance for each test, no two tests touch the same subkey. A test
 * opens or builds a key path, checks State, Path and Key.Name, then calls Close(true), which the
 * assertions show removes keys left without values or subkeys. Other keys are checked through
 * Registry.CurrentUser.
 */
using System;
using Library;
using Microsoft.Win32;
using Xunit;

//Close(true) may delete the shared TelnoVio key, so the tests run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Library.Tests
{
    public class WorkRegKeyTests
    {
        //a name unique to the test run
        private readonly string my_name = "test" + Guid.NewGuid().ToString("N");

        //open a key along a path
        [Fact]
        public void StepInAndOutReportsStatePathAndKey()
        {
            // WriteCreate lets StepIn create missing subkeys; the theory below shows ReadOnly and
            // Write do not.
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);

            Assert.Equal(WorkRegState.Close, local_key.State);
            Assert.True(local_key.Open());
            Assert.Equal(WorkRegState.Open, local_key.State);
            Assert.True(local_key.StepIn(my_name));
            Assert.True(local_key.StepIn("inner"));
            Assert.Equal(WorkRegState.OpenToPath, local_key.State);
            // Path omits the SOFTWARE root, while Key.Name below carries the full hive name.
            Assert.Equal(my_name + @"\inner", local_key.Path, ignoreCase: true);
            Assert.Equal(@"HKEY_CURRENT_USER\SOFTWARE\" + my_name + @"\inner", local_key.Key.Name, ignoreCase: true);
            // StepOut(true) goes up one level and removes the empty "inner" it leaves, so Path is
            // back to my_name.
            local_key.StepOut(true);
            Assert.Equal(my_name, local_key.Path, ignoreCase: true);
            // Close(true) also ends with Key null, so Key must not be used after closing.
            local_key.Close(true);
            Assert.Equal(WorkRegState.Close, local_key.State);
            Assert.Null(local_key.Key);
        }

        [Fact]
        public void OpenMachineReachesSoftware()
        {
            // Machine maps to HKEY_LOCAL_MACHINE, and Open lands on SOFTWARE just as User does.
            WorkRegKey local_key = new WorkRegKey(WorkRegType.Machine, WorkRegMode.ReadOnly);

            Assert.True(local_key.Open());
            Assert.Equal(@"HKEY_LOCAL_MACHINE\SOFTWARE", local_key.Key.Name, ignoreCase: true);
            local_key.Close();
        }

        /// <summary>
        /// For both modes StepIn to a missing name fails and leaves the state at Open, not
        /// OpenToPath; the last assert shows nothing was created.
        /// </summary>
        [Theory]
        [InlineData(WorkRegMode.ReadOnly)]
        [InlineData(WorkRegMode.Write)]
        public void StepInDoesNotCreateWithoutWriteCreate(WorkRegMode the_mode)
        {
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, the_mode);

            Assert.True(local_key.Open());
            Assert.False(local_key.StepIn(my_name));
            Assert.Equal(WorkRegState.Open, local_key.State);
            local_key.Close();
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + my_name));
        }

        [Fact]
        public void ReadOnlyKeyCannotWriteValue()
        {
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.ReadOnly);

            Assert.True(local_key.Open());
            // RegistryKey.SetValue throws UnauthorizedAccessException on a key not opened
            // writable.
            Assert.Throws<UnauthorizedAccessException>(() => local_key.Key.SetValue(my_name, 1));
            local_key.Close();
        }

        //remove what was left empty
        [Fact]
        public void DeleteRemovesEmptyKeysAndKeepsOneWithValue()
        {
            // Builds my_name\kept holding "value" and an empty my_name\kept\empty.
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);

            Assert.True(local_key.Open());
            Assert.True(local_key.StepIn(my_name));
            Assert.True(local_key.StepIn("kept"));
            local_key.Key.SetValue("value", 1);
            Assert.True(local_key.StepIn("empty"));
            // Leaving "empty" with true deletes it because it has no values or subkeys.
            local_key.StepOut(true);
            Assert.Null(local_key.Key.OpenSubKey("empty"));
            // From kept, Close(true) keeps kept because it holds a value, and so keeps my_name
            // above it too.
            local_key.Close(true);

            //the key with a value and its parent stay; clear it and all goes
            Assert.True(WorkReg.KeyPath(local_key, my_name + @"\kept"));
            Assert.Equal(1, local_key.Key.GetValue("value"));
            RegKeyUtil.ValueClear(local_key.Key);
            // With kept's value cleared, both kept and my_name are now empty and are removed.
            local_key.Close(true);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + my_name));
        }

        [Fact]
        public void ReadOnlyDeletesNothing()
        {
            // The WriteCreate key makes the path and closes without deleting, so the ReadOnly key
            // can open it.
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);
            WorkRegKey local_read = new WorkRegKey(WorkRegType.User, WorkRegMode.ReadOnly);

            Assert.True(WorkReg.KeyPath(local_key, my_name + @"\empty"));
            local_key.Close();
            Assert.True(WorkReg.KeyPath(local_read, my_name + @"\empty"));
            // A ReadOnly Close(true) leaves the empty key in place.
            local_read.Close(true);

            //still there for a Write key, which then removes it
            local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.Write);
            // Write opens the existing path without needing to create it, and its Close(true) does
            // remove it.
            Assert.True(WorkReg.KeyPath(local_key, my_name + @"\empty"));
            local_key.Close(true);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + my_name));
        }
    }

    /// <summary>
    /// KeyBuild opens root\gate\build, KeyRoot opens the shared root, and KeyPath opens any path
    /// under SOFTWARE.
    /// </summary>
    public class WorkRegTests
    {
        //gate and build names unique to the test run
        private readonly string my_gate = "gate" + Guid.NewGuid().ToString("N");
        private readonly string my_build = "build" + Guid.NewGuid().ToString("N");

        //open the product's keys
        [Fact]
        public void KeyBuildKeyRootAndKeyPathOpenTheProductKeys()
        {
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);
            WorkRegKey local_read = new WorkRegKey(WorkRegType.User, WorkRegMode.ReadOnly);

            Assert.True(WorkReg.KeyBuild(local_key, my_gate, my_build));
            Assert.Equal(@"TelnoVio\" + my_gate + @"\" + my_build, local_key.Path, ignoreCase: true);
            Assert.True(WorkReg.KeyRoot(local_read));
            Assert.Equal("TelnoVio", local_read.Path, ignoreCase: true);
            Assert.True(WorkReg.KeyPath(local_read, @"TelnoVio\" + my_gate));
            Assert.Equal(@"TelnoVio\" + my_gate, local_read.Path, ignoreCase: true);
            local_read.Close();
            // The read-only key is closed first; the writable key then removes the gate and build
            // keys it left empty.
            local_key.Close(true);
        }

        [Fact]
        public void MissingStepReturnsFalseAndClosesTheKey()
        {
            // ReadOnly cannot create the missing gate, so KeyBuild fails and the key is left
            // closed, not partly open.
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.ReadOnly);

            Assert.False(WorkReg.KeyBuild(local_key, my_gate, my_build));
            Assert.Equal(WorkRegState.Close, local_key.State);
        }
    }

    public class RegKeyUtilTests
    {
        //a gate name unique to the test run
        private readonly string my_gate = "gate" + Guid.NewGuid().ToString("N");

        //clear a key's values
        [Fact]
        public void ValueClearRemovesEveryValue()
        {
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);

            Assert.True(WorkReg.KeyBuild(local_key, my_gate, "clear"));
            local_key.Key.SetValue("a", 1);
            local_key.Key.SetValue("b", "two");
            RegKeyUtil.ValueClear(local_key.Key);
            // Both the integer and the string value are gone.
            Assert.Equal(0, local_key.Key.ValueCount);
            local_key.Close(true);
        }

        //copy values (Mono lets two keys on one path close cleanly only when one is read only)
        [Fact]
        public void ValueCopyKeepsOrReplacesAndLocalNameGivesLastPart()
        {
            // The target is writable, the source read only, as the note above requires.
            WorkRegKey local_to = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);
            WorkRegKey local_from = new WorkRegKey(WorkRegType.User, WorkRegMode.ReadOnly);

            //copy from the gate key to its build key
            Assert.True(WorkReg.KeyBuild(local_to, my_gate, "to"));
            // StepOut with no argument moves from build up to gate without deleting; gate gets
            // a="new" and b="copied", then build "to" gets a="old".
            local_to.StepOut();
            local_to.Key.SetValue("a", "new");
            local_to.Key.SetValue("b", "copied");
            Assert.True(local_to.StepIn("to"));
            local_to.Key.SetValue("a", "old");
            Assert.True(WorkReg.KeyPath(local_from, @"TelnoVio\" + my_gate));
            // LocalName gives the last part of the key's path, here the gate name.
            Assert.Equal(my_gate, RegKeyUtil.LocalName(local_from.Key), ignoreCase: true);

            // With false an existing value is kept, so a stays "old" while the absent b is copied.
            RegKeyUtil.ValueCopy(local_from.Key, local_to.Key, false);
            Assert.Equal("old", local_to.Key.GetValue("a"));
            Assert.Equal("copied", local_to.Key.GetValue("b"));
            // With true existing values are overwritten, so a becomes "new".
            RegKeyUtil.ValueCopy(local_from.Key, local_to.Key, true);
            Assert.Equal("new", local_to.Key.GetValue("a"));
            local_from.Close();

            // Clearing the build's value lets StepOut(true) delete it, and clearing the gate's
            // values lets Close(true) remove the gate.
            RegKeyUtil.ValueClear(local_to.Key);
            local_to.StepOut(true);
            RegKeyUtil.ValueClear(local_to.Key);
            local_to.Close(true);
        }
    }
}
