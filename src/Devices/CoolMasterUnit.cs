/*
 * Represents one CoolMaster unit as a thermostat device. The constructor builds the mode,
 * fan-speed and temperature tables from the configured properties. handleStatus and
 * handleStatusLouvers fold the driver's status reports into the shared device state. The command
 * overrides update local state first and then send a command string to the driver.
 */
using SOLNOTEC.BaseClass;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
	public class CoolMasterUnit : CPLLCHVACDevice
	{
		public const string cOff = "Off";
		public const string cCool = "Cool";
		public const string cHeat = "Heat";
		public const string cAuto = "Auto";
		public const string cDry = "Dry";
		public const string cFan = "Fan";

		private readonly SOLNOTECCoolMaster driver;
		private string acState = string.Empty;
		private string failState = string.Empty;
		private bool filterState;
		private bool demandState;
		private string includeState = string.Empty;

		/// <summary>
		/// Uses the address as ID, address and serial number, so every command built from ID
		/// targets that address. A null properties object still yields a usable unit with only Off
		/// and no fan speeds.
		/// </summary>
		internal CoolMasterUnit(SOLNOTECCoolMaster driver, string address, CoolMasterProps properties)
		{
			this.driver = driver;

			this.ID = address;
			this.Address = address;
			this.SerialNumber = address;
			this.Manufacturer = "CoolMaster";
			this.Model = "CoolMaster Unit";

			this.Name = string.IsNullOrEmpty( properties?.Name ) ? address : properties.Name;

			this.isCentigrade = driver.isCelsius;
			this.hasThermostat = true;
			this.hasSync = true;
			this.useSingleSetPoint = true;
			this.isAvailable = true;

			string modes = properties?.Modes ?? string.Empty;
			string speeds = properties?.Speeds ?? string.Empty;

			// Off is always offered, whatever Modes lists. Its table value only lets the lookup in
			// sendModeCommand succeed, because that method builds the off command separately.
			this.modes.Add( cOff, "set_unit_off" );

			if ( CoolMasterProps.hasMode( modes, CoolMasterStatus.modeCool ) )
				this.modes.Add( cCool, CoolMasterStatus.modeCool );

			if ( CoolMasterProps.hasMode( modes, CoolMasterStatus.modeHeat ) )
				this.modes.Add( cHeat, CoolMasterStatus.modeHeat );

			if ( CoolMasterProps.hasMode( modes, CoolMasterStatus.modeAuto ) )
				this.modes.Add( cAuto, CoolMasterStatus.modeAuto );

			if ( CoolMasterProps.hasMode( modes, CoolMasterStatus.modeDry ) )
				this.modes.Add( cDry, CoolMasterStatus.modeDry );

			if ( CoolMasterProps.hasMode( modes, CoolMasterStatus.modeFan ) )
				this.modes.Add( cFan, CoolMasterStatus.modeFan );

			// A speed matches by its first letter, so both "low,med,high,auto" and "lmha" match.
			foreach ( KeyValuePair<string, string> level in CoolMasterStatus.cSpeeds )
				if ( speeds.IndexOf( level.Value.Substring( 0, 1 ), StringComparison.OrdinalIgnoreCase ) >= 0 )
					this.fanModes.Add( level.Value, level.Key );

			// All three ranges share one set point and get the same limits. In Celsius that is 16
			// to 32 in 0.5 steps, starting at 22; otherwise it is 60 to 90 in whole degrees,
			// starting at 72.
			SOLNOTECRange[] ranges = { this.heat, this.cool, this.auto };

			foreach ( SOLNOTECRange range in ranges )
			{
				range.min = isCentigrade ? 16 : 60;
				range.max = isCentigrade ? 32 : 90;
				range.step = isCentigrade ? 0.5 : 1.0;
				range.value = isCentigrade ? 22 : 72;
			}

			// Stays Off until the first handleStatus call sets the reported mode.
			this.currentMode = cOff;
		}

		public string acMode { get { return acState; } }
		private void setAcMode( string v ) { acState = v; }

		public string failureCode { get { return failState; } }
		private void setFailureCode( string v ) { failState = v; }

		public bool hasFailure { get { return failureCode != string.Empty; } }

		public bool filterSign { get { return filterState; } }
		private void setFilterSign( bool v ) { filterState = v; }

		public bool isDemand { get { return demandState; } }
		private void setIsDemand( bool v ) { demandState = v; }

		internal string getIncludeProperties() { return includeState; }
		internal void setIncludeProperties( string v ) { includeState = v; }

		/// <summary>
		/// handleStatus compares this text before and after an update, so adding or removing a
		/// field here changes what counts as a status change.
		/// </summary>
		public override string ToString()
		{
			return string.Format( "{0};Pwr:{1}:{2};Fail:{3};Filter:{4};Demand:{5};Available:{6}",
				base.ToString(),
				isOn,
				acMode,
				failureCode,
				filterSign ? "Due" : "No",
				isDemand ? "Yes" : "No",
				isAvailable );
		}

		/// <summary>
		/// A failed query, an empty reply or the no-louver value leaves swingModes empty, and
		/// sendSwingCommand then ignores every request. Otherwise the full louver table is offered.
		/// </summary>
		internal void handleStatusLouvers( bool ok, string louver )
		{
			onConsole?.Invoke( $"{ID} Louver List {ok}\n{louver}" );

			if ( !ok || string.IsNullOrEmpty( louver ) || louver == CoolMasterStatus.louverNone )
				return;

			foreach ( KeyValuePair<string, string> swing in CoolMasterStatus.cLouvers )
				swingModes.Add( swing.Key, swing.Value );

			currentSwing = CoolMasterStatus.louverName( louver );
		}

		/// <summary>
		/// Returns true only when ToString differs afterwards. If a step throws, the earlier
		/// assignments stay applied, the error goes to onException and the comparison still runs.
		/// </summary>
		internal bool handleStatus( CoolMasterStatus status )
		{
			onConsole?.Invoke( $"{ID} Status {status}" );

			string before = ToString();
			try
			{
				isOn = status.isOn;
				setAcMode( status.Mode );
				// An unit that is off shows Off, but acMode keeps the reported mode so that
				// setPower(true) can restore it.
				currentMode = isOn ? effectiveMode( status.Mode ) : cOff;
				currentTemp = driver.ToUOM( status.Room, status.isCelsius );
				hasCurrentTemp = true;
				double setpoint = driver.ToUOM( status.Set, status.isCelsius );
				heat.value = setpoint;
				cool.value = setpoint;
				auto.value = setpoint;

				string speed;
				// An empty speed keeps the previous fan mode. An unknown speed is shown as
				// reported.
				if ( !string.IsNullOrEmpty( status.Speed ) )
					currentFanMode = CoolMasterStatus.cSpeeds.TryGetValue( CoolMasterStatus.speedName( status.Speed ), out speed ) ? speed : status.Speed;
				setFailureCode( status.Failure );
				setFilterSign( status.Filter );
				setIsDemand( status.Demand );
				isAvailable = true;
			}
			catch ( Exception ex ) { onException?.Invoke( "CoolMasterUnit " + ID + " Status failure\n", ex ); }

			return before != ToString();
		}

		/// <summary>
		/// Lowercases the text before comparing it with the CoolMasterStatus codes, and modeDryMx
		/// shows as Heat. Null or empty gives Off, and unrecognized text such as "xyz" comes back
		/// unchanged.
		/// </summary>
		private string effectiveMode( string mode )
		{
			string value = (mode ?? string.Empty).ToLowerInvariant();
			if ( value == CoolMasterStatus.modeCool )
				return cCool;
			if ( value == CoolMasterStatus.modeHeat || value == CoolMasterStatus.modeDryMx )
				return cHeat;
			if ( value == CoolMasterStatus.modeAuto )
				return cAuto;
			if ( value == CoolMasterStatus.modeDry )
				return cDry;
			if ( value == CoolMasterStatus.modeFan )
				return cFan;
			return string.IsNullOrEmpty( mode ) ? cOff : mode;
		}

		/// <summary>
		/// Names not in modes, including null, send nothing.
		/// </summary>
		public override void sendModeCommand( string mode )
		{
			onConsole?.Invoke( "CoolMasterUnit " + ID + " sendModeCommand " + mode );

			string code;
			if ( !modes.TryGetValue( mode ?? string.Empty, out code ) )
				return;

			currentMode = mode;
			if ( mode == cOff )
			{
				isOn = false;
				driver.Command( "set_unit_off://" + ID, ID );
				return;
			}

			setAcMode( mode );
			// The mode code is joined to the ID with a space, unlike the "://" commands. Power-on
			// is sent only if the unit was off, and a refresh is queued to confirm the change.
			driver.Command( code + " " + ID, null );
			if ( !isOn )
				driver.Command( "set_unit_on://" + ID, null );
			isOn = true;
			driver.QueueRefresh( ID );
		}

		/// <summary>
		/// Switching on shows the last acMode through effectiveMode before any status arrives.
		/// </summary>
		public override void setPower( bool on )
		{
			onConsole?.Invoke( $"CoolMasterUnit {ID} setPower {on}" );
			isOn = on;
			currentMode = on ? effectiveMode( acMode ) : cOff;
			driver.Command( (on ? "set_unit_on://" : "set_unit_off://") + ID, ID );
		}

		public override void sendFanCommand( string command )
		{
			onConsole?.Invoke( "CoolMasterUnit " + ID + " sendFanCommand " + command );
			string code;
			if ( !fanModes.TryGetValue( command ?? string.Empty, out code ) )
				return;

			currentFanMode = command;
			driver.Command( "set_ac_speed://" + ID + " " + code, ID );
		}

		/// <summary>
		/// swingModes is filled only by handleStatusLouvers, so every request is dropped until
		/// louvers are reported.
		/// </summary>
		public override void sendSwingCommand( string command )
		{
			onConsole?.Invoke( "CoolMasterUnit " + ID + " sendSwingCommand " + command );
			string code;
			if ( !swingModes.TryGetValue( command ?? string.Empty, out code ) )
				return;

			currentSwing = command;
			driver.Command( "set_ac_louver://" + ID + " " + code, null );
		}

		public override void setAutoTemp( double temp ) { setSetPoint( temp ); }

		public override void setHeatTemp( double temp ) { setSetPoint( temp ); }

		public override void setCoolTemp( double temp ) { setSetPoint( temp ); }

		/// <summary>
		/// Writes the value into all three ranges without clamping it to their limits.
		/// </summary>
		private void setSetPoint( double temp )
		{
			onConsole?.Invoke( "CoolMasterUnit " + ID + " setSetPoint " + temp );

			heat.value = temp;
			cool.value = temp;
			auto.value = temp;

			driver.Command( "set_ac_temp://" + ID + " " + driver.ToToggled( temp ), ID );
		}

		/// <summary>
		/// Clears the sign locally at once; a later status report sets it again if the unit still
		/// reports it.
		/// </summary>
		public override void resetFilter()
		{
			onConsole?.Invoke( "CoolMasterUnit " + ID + " resetFilter" );
			setFilterSign( false );
			driver.Command( "reset_filter://" + ID, ID );
		}

		/// <summary>
		/// Refreshes immediately, unlike sendModeCommand, which only queues a refresh.
		/// </summary>
		public override void sync()
		{
			onConsole?.Invoke( "CoolMasterUnit " + ID + " sync" );
			driver.Refresh( ID );
		}
	}
}
