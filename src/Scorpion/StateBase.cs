/*
 * Holds a set of decoded status values as bindable properties and fills them from a raw binary
 * frame. Each setter stores its value and then raises PropertyChanged through OnPropertyChanged,
 * which supplies the property name itself, so bound listeners refresh field by field. FromBinary
 * reads fixed byte offsets of the frame, scales them with calibration values from Configuration,
 * and assigns the properties. Throttle, VoltageInput, Current, Temperature and MotorTemperature
 * are each assigned twice, so each raises two notifications per call.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Scorpion.Lib;

namespace Scorpion
{
    public abstract class StateBase : INotifyPropertyChanged 
	{
		private ResetCause _resetCauses;
		public ResetCause ResetCauses 
		{
			get { return _resetCauses; }
			set
			{
				_resetCauses = value;
				OnPropertyChanged();
			}
		}

	    private ControllerError _errors;
		public ControllerError Errors 
		{
			get { return _errors; }
			set
			{
				_errors = value;
				OnPropertyChanged();
			}
		}
		
		private WorkingMode _mode;
		public WorkingMode Mode 
		{
			get { return _mode; }
			set
			{
				_mode = value;
				OnPropertyChanged();
			}
		}
		
		private float _throttle;
		public float Throttle
		{
			get { return _throttle; }
			set
			{
				_throttle = value;
				OnPropertyChanged();
			}
		}
		
		private float _voltageInput;
		public float VoltageInput
		{
			get { return _voltageInput; }
			set
			{
				_voltageInput = value;
				OnPropertyChanged();
			}
		}
		
		private float _current;
		public float Current
		{
			get { return _current; }
			set
			{
				_current = value;
				OnPropertyChanged();
			}
		}
		
		private float _temperature;
		public float Temperature
		{
			get { return _temperature; }
			set
			{
				_temperature = value;
				OnPropertyChanged();
			}
		}
		
		private float _motorTemperature;
		public float MotorTemperature
		{
			get { return _motorTemperature; }
			set
			{
				_motorTemperature = value;
				OnPropertyChanged();
			}
		}
		
		private ulong _rpm;
		public ulong Rpm
		{
			get { return _rpm; }
			set
			{
				_rpm = value;
				OnPropertyChanged();
			}
		}
		

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) 
		{
			// Copying the delegate to a local keeps a handler that is removed on another thread,
			// between the null check and the call, from causing a null invocation.
			var handler = PropertyChanged;
			if (handler != null) 
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public virtual void FromBinary(Configuration configuration, byte[] data)
		{
			if (configuration == null)
				throw new ArgumentNullException("configuration");              
			if (data == null)
				throw new ArgumentNullException("data");

			// Byte 0 packs two fields: the upper five bits are reset causes and the lower three
			// bits are the mode. For example, 0x2B gives causes 0x28 and mode 3.
			ResetCauses = (ResetCause)(0xF8 & data[0]);
			Mode = (WorkingMode)(data[0] & 0x07);
			Errors = (ControllerError)data[1];
			// The Fraction2Float result is multiplied by 100 and then rounded to one decimal.
			Throttle = MathHelper.Fraction2Float(BitConverter.ToInt16(data, 4)) * 100;
			Throttle = (float)Math.Round(Throttle, 1);
			// The raw value is scaled by raw/0x7FFF times V3*KV, plus VOffset. For example, raw
			// 16384 with V3*KV = 60 gives about 30.0 before the offset.
			VoltageInput = BitConverter.ToInt16(data, 6) * configuration.V3 * configuration.KV / (float)0x7FFF + configuration.VOffset;
			VoltageInput = (float)Math.Round(VoltageInput, 2);
			Current = BitConverter.ToInt16(data, 8) * configuration.V3 * configuration.KI / (float)0x7FFF + configuration.IOffset;
			Current = (float)Math.Round(Current, 1);

			short raw0 = BitConverter.ToInt16(data, 10);
			// A raw value of 32767 would make the divider denominator zero, and the log needs a
			// positive RP0, so either case reports 0. Subtracting 273.15 turns the Kelvin result
			// into Celsius.
			if (raw0 != short.MaxValue && configuration.RP0 > 0)
			{
				var dividerRatio0 = (float) raw0 / (short.MaxValue - raw0);
				// A raw value of zero or below gives a ratio whose log is undefined, so the
				// temperature falls back to 0.
				if (dividerRatio0>0)
					Temperature = configuration.B0 / (float)Math.Log(dividerRatio0 / configuration.RP0) - 273.15f;
				else 
					Temperature = 0;
			}
			else
			{
				Temperature = 0;
			}
			Temperature = (float)Math.Round(Temperature, 1);


			// Bytes 12-13 are decoded the same way as bytes 10-11, but with RP1 and B1.
			short raw1 = BitConverter.ToInt16(data, 12);
			if (raw1 != short.MaxValue && configuration.RP1 > 0)
			{
				var dividerRatio1 = (float) raw1 / (short.MaxValue-raw1);
				if (dividerRatio1>0)
					MotorTemperature = configuration.B1 / (float) Math.Log(dividerRatio1/ configuration.RP1) - 273.15f;
				else
					MotorTemperature = 0;
			}
			else
			{
				MotorTemperature = 0;
			}
			MotorTemperature = (float) Math.Round(MotorTemperature, 1);

			// Bytes 14-15 are unsigned and count in units of ten, so raw 150 gives 1500.
			Rpm = BitConverter.ToUInt16(data, 14) * 10U;
		}
    }
}
