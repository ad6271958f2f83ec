/*
 * Immutable entity value describing a level change: a target, a duration and an optional start
 * level, each set once by the constructor.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Values;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extensions;

namespace SOLNOTEC.SDK.Definitions
{
    [EntityDataType(Id = "crestron:LevelTransition")]
    public class LevelTransition
    {
        private double _Target;
        private long _Duration;
        /// <summary>
        /// Start is nullable, so null leaves the starting level unspecified, while Target and
        /// Duration always carry a value.
        /// </summary>
        private double? _Start;

        public LevelTransition(double target, long duration, double? start)
        {
            Target = target;
            Duration = duration;
            Start = start;
        }


        [EntityProperty]
        public double Target { get { return _Target; } private set { _Target = value; } }


        [EntityProperty]
        public long Duration { get { return _Duration; } private set { _Duration = value; } }


        [EntityProperty]
        public double? Start { get { return _Start; } private set { _Start = value; } }
    }
}
