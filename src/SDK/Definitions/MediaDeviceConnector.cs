/*
 * Immutable entity value describing one connector of a media device: its name, node, group, slot
 * label and type, the content attributes it carries, the connectors it excludes and its
 * compatibility ids. The constructor assigns all eight properties through private setters, with no
 * validation.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extensions;

using System.Collections.Generic;

namespace SOLNOTEC.SDK.Definitions
{
    [EntityDataType(Id = "mediaDevice:Connector")]
    public class MediaDeviceConnector
    {
        private string _Name;
        private string _Node;
        private string _Group;
        /// <summary>
        /// The three collections are stored by reference as passed, so a caller that keeps and
        /// changes one changes this connector; null is stored as given.
        /// </summary>
        private ICollection<MediaDeviceContentAttribute> _ContentAttributes;
        private string _SlotLabel;
        private MediaDeviceConnectorType _Type;
        /// <summary>
        /// Holds connector identifiers as plain strings, and nothing here checks that they name
        /// real connectors.
        /// </summary>
        private ICollection<string> _MutuallyExclusiveConnectors;
        private ICollection<string> _CompatibilityIds;

        /// <summary>
        /// The arguments come in the same order as the properties, and each is assigned unchanged.
        /// </summary>
        public MediaDeviceConnector(string name, string node, string group, ICollection<MediaDeviceContentAttribute> contentAttributes, string slotLabel, MediaDeviceConnectorType type, ICollection<string> mutuallyExclusiveConnectors, ICollection<string> compatibilityIds)
        {
            Name = name;
            Node = node;
            Group = group;
            ContentAttributes = contentAttributes;
            SlotLabel = slotLabel;
            Type = type;
            MutuallyExclusiveConnectors = mutuallyExclusiveConnectors;
            CompatibilityIds = compatibilityIds;
        }


        [EntityProperty]
        public string Name { get { return _Name; } private set { _Name = value; } }


        [EntityProperty]
        public string Node { get { return _Node; } private set { _Node = value; } }


        [EntityProperty]
        public string Group { get { return _Group; } private set { _Group = value; } }


        [EntityProperty]
        public ICollection<MediaDeviceContentAttribute> ContentAttributes { get { return _ContentAttributes; } private set { _ContentAttributes = value; } }


        [EntityProperty]
        public string SlotLabel { get { return _SlotLabel; } private set { _SlotLabel = value; } }


        [EntityProperty]
        public MediaDeviceConnectorType Type { get { return _Type; } private set { _Type = value; } }


        [EntityProperty]
        public ICollection<string> MutuallyExclusiveConnectors { get { return _MutuallyExclusiveConnectors; } private set { _MutuallyExclusiveConnectors = value; } }


        [EntityProperty]
        public ICollection<string> CompatibilityIds { get { return _CompatibilityIds; } private set { _CompatibilityIds = value; } }
    }
}
