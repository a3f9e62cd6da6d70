/*
 * A fixed list of three manual device choices, each pairing a GUID with a display name. ToString
 * returns the name, so a ComboBox bound to the list shows names without an item template.
 */
using System;
using System.Collections.Generic;

namespace ZaldeNix
{
    public class ManualDeviceId
    {
        public Guid Id { get; private set; }
        public string Name { get; private set; }

        public ManualDeviceId(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class NahimicSettingsManualDeviceIdsList : List<ManualDeviceId> 
    {
        public NahimicSettingsManualDeviceIdsList()
        {
            // The first entry's id is Guid.Empty. All three ids are distinct, so a lookup by GUID
            // finds at most one entry.
            ManualDeviceId item = new ManualDeviceId(Guid.Empty, "HeadPhones");
            this.Add(item);

            item = new ManualDeviceId(new Guid("{00000000-0000-0000-0000-000000000001}"), "Generic Speakers");
            this.Add(item);

            item = new ManualDeviceId(new Guid("{00000000-0000-0000-0000-000000000002}"), "Internal Speakers");
            this.Add(item);
        }
    }
}
