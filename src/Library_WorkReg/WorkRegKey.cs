using System;
using System.Collections;
using Microsoft.Win32;

namespace Library
{
    /// <summary>
    /// Holds the opened registry keys as a stack. Index 0 is the hive root, index 1 its SOFTWARE
    /// key, and each later entry is a subkey stepped into below the one before. Each key is closed
    /// as it is removed from the list.
    /// </summary>
    public class WorkRegKey
    {        
        //private members
        private WorkRegType my_type;
        /// <summary>
        /// Decides whether keys are opened writable and whether missing subkeys are created. It
        /// cannot change after construction.
        /// </summary>
        private WorkRegMode my_mode;
        private ArrayList list_key;

        //constructor (default)
        public WorkRegKey()
        {
            // By default the key uses the current-user hive and is read-only.
            my_type = WorkRegType.User;
            my_mode = WorkRegMode.ReadOnly;

            //initialize the list
            list_key = new ArrayList();
        }

        //constructor (overloaded - input mode)
        public WorkRegKey(WorkRegType the_type, WorkRegMode the_mode)
        {
            my_type = the_type;
            my_mode = the_mode;

            //initialize the list
            list_key = new ArrayList();
        }

        //destructor
        ~WorkRegKey()
        {
            // Releases any keys still held if the object is collected without Close.
            Close();
        }

        //public properties
        
        //type
        public WorkRegType MyType
        {
            get
            {
                return my_type;
            }            
        }

        //mode
        public WorkRegMode MyMode
        {
            get
            {
                return my_mode;
            }
        }

        //state
        public WorkRegState State
        {
            get
            {
                // The state is Close with nothing held, and Open with only the hive and SOFTWARE.
                // It becomes OpenToPath once at least one subkey has been entered.
                WorkRegState local_state = WorkRegState.Close;
                int local_count = list_key.Count;

                //determine the state
                if (local_count > 0)
                {
                    local_state = WorkRegState.Open;
                    if (local_count > 2)
                    {
                        local_state = WorkRegState.OpenToPath;
                    }
                }

                return local_state;
            }
        }

        //path
        public string Path
        {
            get
            {
                string local_path = string.Empty;
                // Only entries from index 2 form the path, relative to SOFTWARE, so stepping into
                // A then B gives "A\B". The path is empty when no subkey has been entered.
                int local_count = list_key.Count;
                int i;

                //is there a path
                if (local_count > 2)
                {
                    //add each name to the list
                    for (i = 2; i < local_count; i++)
                    {
                        //add a backslash (if needed)
                        if (local_path.Length > 0)
                        {
                            local_path += @"\";
                        }

                        //add the name
                        local_path += RegKeyUtil.LocalName((RegistryKey)list_key[i]);
                    }
                }

                return local_path;
            }
        }


        //key
        public RegistryKey Key
        {
            get
            {
                // Null when closed. Right after Open this is SOFTWARE; otherwise it is the
                // innermost subkey.
                RegistryKey local_key = null;
                int local_count = list_key.Count;

                //if the level is not zero, return the last key
                if (local_count > 0)
                {
                    local_key = (RegistryKey)list_key[local_count - 1];
                }

                return local_key;
            }
        }

        //public methods

        //method : Open
        public bool Open()
        {
            // Any keys already held are closed first, so reopening starts a new chain instead of
            // stacking on the old one.
            bool result = false;

            //close any registry records
            Close();
            
            //open a base key and see if there are errors            
            try
            {
                // Stays null for a type value not handled below, which makes Open fail.
                RegistryKey local_base_key = null;

                //which key?
                switch (my_type)
                {
                    
                    case (WorkRegType.User):
                    {
                        local_base_key = Registry.CurrentUser;
                        break;
                    }
                    
                    case (WorkRegType.Machine):
                    {
                        local_base_key = Registry.LocalMachine;
                        break;
                    }
                }

                //has it been opened
                if (local_base_key == null)
                {
                    throw new Exception("Cannot open \"HKEY_\" key");
                }
                else
                {
                    //insert the base key into the list
                    list_key.Add(local_base_key);

                    //attempt to open the software key
                    RegistryKey local_soft_key = local_base_key.OpenSubKey("SOFTWARE", can_write);

                    //has it been opened
                    if (local_soft_key == null)
                    {
                        // The hive is already in the list here, so the Close in the catch releases
                        // it and leaves the list empty. Open then returns false instead of
                        // throwing.
                        throw new Exception("Cannot open \"SOFTWARE\" key");
                    }
                    else
                    {
                        //insert the software key into the list
                        list_key.Add(local_soft_key);

                        //success
                        result = true;
                    }
                }
            }
            catch
            {
                //ignore any exceptions
                Close();
            }

            return result;
        }

        //method : StepIn (string)
        public bool StepIn(string the_name)
        {
            // Returns false and leaves the list unchanged when the key is not open. This method
            // never throws.
            bool result = false;
            int local_count = list_key.Count;

            //if the level is not zero, then use top of the list
            if (local_count > 0)
            {
                RegistryKey local_parent_key = (RegistryKey)list_key[local_count - 1];

                //attempt to step into the key and see if there are errors
                try
                {
                    // The subkey is opened writable only in Write and WriteCreate modes.
                    RegistryKey local_key = local_parent_key.OpenSubKey(the_name, can_write);

                    //is the key valid
                    if (local_key == null)
                    {
                        //see if the key can be created
                        if (can_create)
                        {
                            // Creation is tried only in WriteCreate mode; in any other mode a
                            // missing subkey fails the step.
                            try
                            {
                                local_key = local_parent_key.CreateSubKey(the_name);
                            }
                            catch(Exception e)
                            {
                                // Both failures are caught by the outer catch, so the list is
                                // unchanged and false is returned.
                                throw new Exception("Cannot create \"" + the_name + "\" key {" + e.Message + "}");
                            }
                        }
                        else
                        {
                            throw new Exception("Cannot open \"" + the_name + "\" key");
                        }
                    }

                    //insert the key into the list
                    list_key.Add(local_key);

                    //success
                    result = true;
                }
                catch
                {
                    //ignore any exceptions
                }
            }

            return result;
        }

        //method : StepOut
        public void StepOut()
        {
            StepOut(false);
        }

        //method : StepOut (delete)
        public void StepOut(bool delete)
        {
            // The hive and SOFTWARE entries are never removed; with two or fewer entries this does
            // nothing.
            int local_count = list_key.Count;

            //if the level is above two, remove the top entry in the list
            if (local_count > 2)
            {
                RegistryKey local_key = (RegistryKey)list_key[local_count - 1];
                string local_name = RegKeyUtil.LocalName(local_key);
                // Counted before Close, because a closed handle can no longer be queried.
                int local_sum = local_key.SubKeyCount + local_key.ValueCount;

                local_key.Close();
                // The pre-decrement makes local_count the new size, so local_count - 1 below
                // indexes the parent.
                list_key.RemoveAt(--local_count);

                //see if the entry should be deleted
                if (delete && can_write && (local_sum == 0))
                {
                    // The key is deleted only when asked, writable and empty (no subkeys, no
                    // values). A failed delete is ignored and the key stays.
                    RegistryKey local_parent_key = (RegistryKey)list_key[local_count - 1];

                    try
                    {
                        local_parent_key.DeleteSubKey(local_name);
                    }
                    catch
                    {
                        //ignore all errors
                    }
                }
            }
        }

        //method : Close
        public void Close()
        {
            Close(false);
        }

        //method : Close (delete)
        public void Close(bool delete)
        {
            int local_count = list_key.Count;

            if (local_count > 0)
            {
                //close any paths
                while (local_count > 2)
                {
                    // Unwinding from the innermost level lets deletion cascade: once a child is
                    // deleted, its parent may count as empty and be deleted in turn.
                    StepOut(delete);
                    local_count--;
                }

                //close the software key
                if (local_count == 2)
                {
                    // SOFTWARE and the hive are only closed, never deleted, even when delete is
                    // true.
                    RegistryKey local_key = (RegistryKey)list_key[local_count - 1];

                    local_key.Close();
                    list_key.RemoveAt(--local_count);
                }

                //close the base key
                if (local_count == 1)
                {
                    RegistryKey local_key = (RegistryKey)list_key[local_count - 1];

                    local_key.Close();
                    list_key.RemoveAt(--local_count);
                }
            }
        }

        //private properties
        private bool can_write
        {
            get
            {
                bool result = false;

                switch (my_mode)
                {
                    case (WorkRegMode.Write):
                    case (WorkRegMode.WriteCreate):
                    {
                        result = true;
                        break;
                    }
                }
                    
                return result;
            }
        }

        private bool can_create
        {
            get
            {
                bool result = false;

                switch (my_mode)
                {
                    case (WorkRegMode.WriteCreate):
                    {
                        result = true;
                        break;
                    }
                }
                    
                return result;
            }
        }
    }

    //Support types
    public enum WorkRegType { User, Machine };
    /// <summary>
    /// WriteCreate also allows writing, and only WriteCreate creates missing subkeys.
    /// </summary>
    public enum WorkRegMode { ReadOnly, Write, WriteCreate };
    public enum WorkRegState { Close, Open, OpenToPath };
}
