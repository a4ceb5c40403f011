/*
 * Holds a fixed 28-byte binary header for one time series and converts between its packed fields
 * and .NET values. The constructor sets fixed defaults, then fills the date fields through
 * set_StartTime and lets SetErrorKind override the error and source bytes. The start time is
 * stored as century, year-in-century, month, day, hour and minute. ComputeInterval turns the
 * interval unit code and count into a TimeSpan, and get_EndTime adds that to the start. The
 * section properties are second names that read the same fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Sequential layout with Pack = 1 makes the field declaration order the byte order with no
    /// padding, so reordering, adding or resizing a field changes the 28-byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(28)]
    internal struct TimeSeriesHeader
    {
        /// <summary>
        /// Three-byte length kept through UInt24; the constructor writes 28, matching the
        /// StructSize attribute.
        /// </summary>
        private UInt24 length;
        private byte headerVersion;                                 //1
        private byte errorCode;                                     //1
        private byte sourceType;                                    //1
        private byte sourceSubtype;                                 //1
        private byte statusFlags;                                   //1
        private byte sensorNumber;                                  //1
        private byte channelNumber;                                 //1
        private ushort reserved;                                    //2
        private byte year;                                          //1
        private byte month;                                         //1
        private byte day;                                           //1
        private byte hour;                                          //1
        private byte minute;                                        //1
        private byte intervalUnit;                                  //1
        private byte intervalCount;                                 //1
        private byte second;                                        //1
        private byte hundredths;                                    //1
        private UInt16Pair phase;
        private byte spare;                                         //1
        private byte century;                                       //1
        private byte extraFlags;                                    //1
        private SignMagnitudeInt16 offset;                          //2

        /// <summary>
        /// sensor, channel and count are cast to byte, which keeps only the low byte in an
        /// unchecked context, so 300 is stored as 44.
        /// </summary>
        public TimeSeriesHeader(bool acknowledged, int sensor, short offsetValue, 
            int channel, int count, DateTime start, ErrorKind error)
        {
            length = UInt24.FromInt32(28);          

            headerVersion = 0;
            errorCode = 0;
            sourceType = 0;
            sourceSubtype = 0;
            // Bit 0x80 is always set; bit 0x40 is added only when acknowledged is true.
            statusFlags = acknowledged ? (byte)0xC0 : (byte)0x80;
            sensorNumber = (byte)sensor;    
            channelNumber = (byte)channel; //channel number    
            reserved = 0;
            
            year = 0; //year two digits
            month = 0; //month
            day = 0; //day    
            hour = 0; //hour 
            minute = 0; //minute

            // Unit code 1 is one hour in ComputeInterval, so count is a number of hours unless
            // set_IntervalUnit changes the unit later.
            intervalUnit = 1; 
            intervalCount = (byte)count;
            second = 0; //sec
            hundredths = 0; //100ths
            phase = UInt16Pair.FromUInt16((ushort)0); //phase

            spare = 0;

            century = 0; //century number
            extraFlags = 0;
            offset = new SignMagnitudeInt16(offsetValue);

            // The date bytes are zeroed above and filled here. SetErrorKind runs last so that its
            // source and version values replace the zeros set above.
            set_StartTime(start);
            SetErrorKind(error);
        }

        #region Property Setters & Getters
        public uint get_Length() { return UInt24.ToInt32(length); }
        public void set_Length(uint value) { length = UInt24.FromUInt32(value); }

        public byte get_HeaderVersion() { return headerVersion; }
        public void set_HeaderVersion(byte value) { headerVersion = value; }

        public byte get_ErrorCode() { return errorCode; }
        public void set_ErrorCode(byte value) { errorCode = value; }

        public byte get_SourceType() { return sourceType; }
        public void set_SourceType(byte value) { sourceType = value; }

        public byte get_SourceSubtype() { return sourceSubtype; }
        public void set_SourceSubtype(byte value) { sourceSubtype = value; }

        public byte get_StatusFlags() { return statusFlags; }
        public void set_StatusFlags(byte value) { statusFlags = value; }

        public byte get_SensorNumber() { return sensorNumber; }
        public void set_SensorNumber(byte value) { sensorNumber = value; }

        public byte get_ChannelNumber() { return channelNumber; }
        public void set_ChannelNumber(byte value) { channelNumber = value; }

        public ushort get_Reserved() { return reserved; }
        public void set_Reserved(ushort value) { reserved = value; }

        public byte get_Year() { return year; }

        public byte get_Month() { return month; }

        public byte get_Day() { return day; }

        public byte get_Hour() { return hour; }

        public byte get_Minute() { return minute; }

        public byte get_IntervalUnit() { return intervalUnit; }
        public void set_IntervalUnit(byte value) { intervalUnit = value; }

        public byte get_IntervalCount() { return intervalCount; }
        public void set_IntervalCount(byte value) { intervalCount = value; }

        public byte get_Second() { return second; }
        public void set_Second(byte value) { second = value; }

        public byte get_Hundredths() { return hundredths; }
        public void set_Hundredths(byte value) { hundredths = value; }

        public int get_Phase() { return UInt16Pair.ToUInt16(phase); }

        public byte get_Spare() { return spare; }
        public void set_Spare(byte value) { spare = value; }

        public byte get_Century() { return century; }

        public byte get_ExtraFlags() { return extraFlags; }
        public void set_ExtraFlags(byte value) { extraFlags = value; }

        public short get_Offset() { return SignMagnitudeInt16.ToInt16(offset); }
        public void set_Offset(short value) { offset = SignMagnitudeInt16.FromInt16(value); }

        /// <summary>
        /// Inverse of set_StartTime: century 21 with year 24 gives 20*100+24 = 2024, and century 20
        /// with year 100 gives 2000.
        /// </summary>
        public int get_FullYear() { return (this.get_Century() - 1) * 100 + this.get_Year(); }

        #endregion Property Setters & Getters

        #region Section Properties
        public uint Size => get_Length();
        public byte TableVersion => headerVersion;
        public byte Center => errorCode;
        public byte ProcessId => sourceType;
        public byte GridId => sourceSubtype;
        public byte SectionFlags { get => statusFlags; set => statusFlags = value; }
        public byte Parameter => sensorNumber;
        public byte LevelType => channelNumber;
        /// <summary>
        /// reserved is split into bytes: 0x0A05 gives FirstLevel 5 and SecondLevel 10.
        /// </summary>
        public byte FirstLevel => (byte)(reserved & 255);
        public byte SecondLevel => (byte)(reserved >> 8);
        public byte TimeUnit => intervalUnit;
        public byte Period1 => intervalCount;
        public byte Period2 => second;
        public byte TimeRangeIndicator => hundredths;
        public int AverageCount => get_Phase();
        public byte MissingCount => spare;
        public short DecimalScale => get_Offset();
        public DateTime ReferenceTime => get_StartTime();
        #endregion Section Properties

        /// <summary>
        /// The error byte is always written. Only Value88 also sets source type 1, subtype 5 and
        /// header version 1.
        /// </summary>
        private void SetErrorKind(ErrorKind kind)
        {
            set_ErrorCode((byte)kind);
            if (kind == ErrorKind.Value88)
            {
                set_SourceType(1);
                set_SourceSubtype(5);
                set_HeaderVersion(1);
            }
        }

        /// <summary>
        /// Seconds are always 0 and the Kind is always Utc. Zero or out-of-range date bytes, such
        /// as month 0, make the DateTime constructor throw.
        /// </summary>
        public DateTime get_StartTime() { return new DateTime(this.get_FullYear(), 
            (int)this.get_Month(), (int)this.get_Day(), (int)this.get_Hour(), 
            (int)this.get_Minute(), 0, DateTimeKind.Utc); }
        /// <summary>
        /// Year 2000 gives yearInCentury 100 and century (1999/100)+1 = 20, so the last year of
        /// each century is stored as 100. Year 2024 gives 24 and 21. The input Kind is not
        /// converted, seconds are dropped, and the second and hundredths fields are left unchanged.
        /// </summary>
        public void set_StartTime(DateTime time) 
        {
            int yearInCentury = time.Year % 100;
            if (yearInCentury == 0)
            {
                yearInCentury = 100;
            }

            int centuryNumber = (time.Year - 1) / 100 + 1;
            this.century = (byte)centuryNumber;
            this.year = (byte)yearInCentury;
            this.month = (byte)time.Month;
            this.day = (byte)time.Day;
            this.hour = (byte)time.Hour;
            this.minute = (byte)time.Minute;
        }

        public DateTime get_EndTime() { return this.get_StartTime() + this.ComputeInterval(); }

        /// <summary>
        /// A non-zero hundredths byte is rejected before the unit code is read.
        /// </summary>
        public TimeSpan ComputeInterval()
        {
            if (this.get_Hundredths() != 0)
            {
                throw new NotSupportedException(string.Format(ResourceStrings.GetString(96437), this.get_Hundredths()));
            }
            TimeSpan ts = new TimeSpan();
            // Only these unit codes are supported; any other code throws NotSupportedException
            // with the code in the message.
            switch (this.get_IntervalUnit())
            {
                case 0:
                    ts = TimeSpan.FromMinutes(1);
                    break;
                case 1:
                    ts = TimeSpan.FromHours(1);
                    break;
                case 2:
                    ts = TimeSpan.FromDays(1);
                    break;
                case 10:
                    ts = TimeSpan.FromHours(3);
                    break;
                case 11:
                    ts = TimeSpan.FromHours(6);
                    break;
                case 12:
                    ts = TimeSpan.FromHours(12);
                    break;
                case 13:
                    ts = TimeSpan.FromMinutes(15);
                    break;
                case 14:
                    ts = TimeSpan.FromMinutes(30);
                    break;
                case 254:
                    ts = TimeSpan.FromSeconds(1);
                    break;
                default:
                    throw new NotSupportedException(string.Format(ResourceStrings.GetString(96530), this.get_IntervalUnit()));
            }
            // The unit span is multiplied by intervalCount: unit 11 (6 hours) with count 4 gives
            // 24 hours, and count 0 gives an empty span, so end time equals start time.
            return TimeSpan.FromTicks(ts.Ticks * this.get_IntervalCount());
        }

        /// <summary>
        /// Tests bit 0x80, the bit the constructor sets in both cases. IsSuppressed below tests bit
        /// 0x40.
        /// </summary>
        public bool IsAcknowledged() { return (this.get_StatusFlags() & 0x80) == 128; }

        public bool IsSuppressed() { return (this.get_StatusFlags() & 64) == 64; }
        
    }
}
