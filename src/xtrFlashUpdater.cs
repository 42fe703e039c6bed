/*
 * Runs a firmware update of a serial-connected device from an Intel HEX file, and exposes progress
 * percentages and bar visibility as change-notifying properties for a bound view.
 * checkFirmwareVersion reads the device's version with *IDN? and compares it with the version
 * taken from the hex file name, then may run a flash remap for some older versions. eraseFlash()
 * creates and opens the port kept in sp, switches the device into IAP mode and sends two fixed
 * records; programFlash() sends the file's data records sorted by address; verifyFlash() reads
 * memory back, compares it with the file, closes the port and hides the bars. The three stage
 * methods share sp, so they must run in erase, program, verify order: only eraseFlash() opens the
 * port and only verifyFlash() closes it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Text.RegularExpressions;
using System.IO;

namespace MineNo
{
    /// <summary>
    /// Implements INotifyPropertyChanged so WPF bindings see progress and visibility changes as the
    /// stages run.
    /// </summary>
    public class xtrFlashUpdater : INotifyPropertyChanged
    {
        #region Properties
        private string _hexFileName;
        private int _baudRate;
        private string _comPort;
        private int _erasePercentDone;
        private int _programPercentDone;
        private int _verifyPercentDone;
        private Visibility _eraseVisibility;
        private Visibility _programVisibility;
        private Visibility _verifyVisibility;
        private bool _Idle;

        /// <summary>
        /// Each stage method builds a FileInfo from this name, and getHexFileVersionNumber reads
        /// the version from it. This setter and those below raise PropertyChanged only when the
        /// value differs; string.Equals compares ordinally, so a change of letter case alone still
        /// counts as a change.
        /// </summary>
        public string hexFileName
        {
            get { return _hexFileName; }
            set
            {
                if (!string.Equals(_hexFileName, value))
                {
                    _hexFileName = value;
                    notifyPropertyChanged(nameof(hexFileName));
                }
            }
        }
        /// <summary>
        /// Stored as int, but eraseFlash() casts it to ushort when it opens the port, so a value
        /// set above 65535 wraps: 115200 becomes 115200 - 65536 = 49664.
        /// </summary>
        public int baudRate
        {
            get { return _baudRate; }
            set
            {
                if (!(_baudRate == value))
                {
                    _baudRate = value;
                    notifyPropertyChanged(nameof(baudRate));
                }
            }
        }
        public string comPort
        {
            get { return _comPort; }
            set
            {
                if (!string.Equals(_comPort, value))
                {
                    _comPort = value;
                    notifyPropertyChanged(nameof(comPort));
                }
            }
        }
        /// <summary>
        /// Setting the erase value also copies it into programPercentDone. That copy raises its own
        /// notification first, then erasePercentDone's follows, so a view bound only to
        /// programPercentDone still follows erase progress.
        /// </summary>
        public int erasePercentDone
        {
            get { return _erasePercentDone; }
            protected set
            {
                if (!(erasePercentDone == value))
                {
                    _erasePercentDone = value;
                    programPercentDone = _erasePercentDone;
                    notifyPropertyChanged(nameof(erasePercentDone));
                }
            }
        }
        /// <summary>
        /// Takes its own value from programFlash and copies from the erase and verify setters, so
        /// one bar bound here can show every stage.
        /// </summary>
        public int programPercentDone
        {
            get { return _programPercentDone; }
            protected set
            {
                if (!(programPercentDone == value))
                {
                    _programPercentDone = value;
                    notifyPropertyChanged(nameof(programPercentDone));
                }
            }
        }
        /// <summary>
        /// Works like erasePercentDone, but its setter is public while the erase and program
        /// setters are protected.
        /// </summary>
        public int verifyPercentDone
        {
            get { return _verifyPercentDone; }
            set
            {
                if (!(verifyPercentDone == value))
                {
                    _verifyPercentDone = value;
                    programPercentDone = _verifyPercentDone;
                    notifyPropertyChanged(nameof(verifyPercentDone));
                }
            }
        }
        /// <summary>
        /// displayStatusBars changes this and the two visibility properties below together.
        /// </summary>
        public Visibility eraseVisibility
        {
            get { return _eraseVisibility; }
            protected set
            {
                if (!(eraseVisibility == value))
                {
                    _eraseVisibility = value;
                    notifyPropertyChanged(nameof(eraseVisibility));
                }
            }
        }
        public Visibility programVisibility
        {
            get { return _programVisibility; }
            protected set
            {
                if (!(programVisibility == value))
                {
                    _programVisibility = value;
                    notifyPropertyChanged(nameof(programVisibility));
                }
            }
        }
        public Visibility verifyVisibility
        {
            get { return _verifyVisibility; }
            protected set
            {
                if (!(verifyVisibility == value))
                {
                    _verifyVisibility = value;
                    notifyPropertyChanged(nameof(verifyVisibility));
                }
            }
        }

        /// <summary>
        /// The constructor sets this to true; the class raises a notification only when the value
        /// actually changes.
        /// </summary>
        public bool Idle
        {
            get { return _Idle; }
            set
            {
                if (!(Idle == value))
                {
                    _Idle = value;
                    notifyPropertyChanged(nameof(Idle));
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Raised through notifyPropertyChanged with the name of the property that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Members
        public const int address = 0x01;
        public const int defaultProgressBarStatus = 0;
        public const uint flashSectorSize = 128;
        public const uint flashSize = 65536; // = 64k
        /// <summary>
        /// 65536 / 128 gives 512 sectors.
        /// </summary>
        public const uint flashSectors = flashSize / flashSectorSize;
        /// <summary>
        /// Used by the constructor, so the bars start hidden until a stage calls displayStatusBars.
        /// </summary>
        public const Visibility defaultVisibility = Visibility.Hidden;
        /// <summary>
        /// Parsed with the invariant culture in checkFirmwareVersion, so the '.' is read as the
        /// decimal point on any machine.
        /// </summary>
        public const string mimimumFlashVersionSupported = "2.21";
        #endregion

        #region Constructor
        /// <summary>
        /// No handler can be attached yet, so the notifications raised here reach no one. The
        /// percent setters see 0 already and raise nothing. The visibility fields start at Visible,
        /// the enum's zero value, so setting Hidden is a real change.
        /// </summary>
        public xtrFlashUpdater(string hexFileName, ushort baudRate, string comPort)
        {
            this.hexFileName            = hexFileName;
            this.baudRate               = baudRate;
            this.comPort                = comPort;
            this.erasePercentDone       = defaultProgressBarStatus;
            this.programPercentDone     = defaultProgressBarStatus;
            this.verifyPercentDone      = defaultProgressBarStatus;
            this.eraseVisibility        = defaultVisibility;
            this.programVisibility      = defaultVisibility;
            this.verifyVisibility       = defaultVisibility;
            this.Idle                   = true;

            
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets all three percentages to 0 before changing visibility. Because the erase and verify
        /// setters copy into programPercentDone, the program bar ends at 0 either way.
        /// </summary>
        protected void displayStatusBars(Visibility vis)
        {
            erasePercentDone = defaultProgressBarStatus;
            programPercentDone = defaultProgressBarStatus;
            verifyPercentDone = defaultProgressBarStatus;
            eraseVisibility = vis;
            programVisibility = vis;
            verifyVisibility = vis;
        }
        /// <summary>
        /// Sends two Intel HEX-format records, each framed as ':' plus two hex digits per byte. The
        /// checksum byte is filled in before each record is sent.
        /// </summary>
        protected void eraseFlash(StreamReader reader, xtrSerialPort sp)
        {
            // Layout: byte count 3, address 0x0000, record type 3, three data bytes, and a final
            // slot that starts at 0 and receives the checksum.
            ushort[] usrarea_footprint_erase = new ushort[] { 3, 0, 0, 3, 0x0b, 0, 0, 0 };

            ushort chksum = ChecksumCalculator.GetChecksum(usrarea_footprint_erase, 0, (ushort)(usrarea_footprint_erase.Length - 1));
            // The sum is negated and masked to one byte. For example, if GetChecksum returns 0x11,
            // then -0x11 & 0xff gives 0xEF, so the bytes of the record then add up to 0 modulo
            // 256.
            chksum = (byte)((-chksum)&0xff); // 2's complement
            usrarea_footprint_erase[usrarea_footprint_erase.Length-1] = chksum;
            string usrarea_cmd = string.Empty;
            foreach (ushort by in usrarea_footprint_erase)
            {
                // ToString("X") gives "B" for 0x0b, and the padding turns it into "0B". This keeps
                // every byte at exactly two digits, as the record format needs.
                string chr = by.ToString("X");
                if (chr.Length == 1)
                    chr = "0" + chr;
                usrarea_cmd += (chr);
            }
            sp.transmitCommand (':'+usrarea_cmd);
            

            // Differs from the first record only in the data byte at index 5 (0x40), so its
            // checksum is worked out afresh.
            ushort[] core_footprint_erase = new ushort[] { 3, 0, 0, 3, 0x0b, 0x40, 0, 0 };

            chksum = ChecksumCalculator.GetChecksum(core_footprint_erase, 0, (ushort)(core_footprint_erase.Length - 1));
            chksum = (byte)((-chksum)&0xff); // 2's complement
            core_footprint_erase[core_footprint_erase.Length-1] = chksum;
            usrarea_cmd = string.Empty;
            foreach (ushort by in core_footprint_erase)
            {
                string chr = by.ToString("X");
                if (chr.Length == 1)
                    chr = "0" + chr;
                usrarea_cmd += (chr);
            }
            sp.transmitCommand (':'+usrarea_cmd);
        }
        /// <summary>
        /// Sends data records only; eraseFlash() must already have opened sp and put the device in
        /// IAP mode.
        /// </summary>
        protected void programFlash(StreamReader reader, xtrSerialPort sp)
        {
            // Rewinds to the start so the query reads the whole file.
            reader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            // Zero-length records such as the end-of-file record are dropped, because one is sent
            // explicitly after the data. The character at AddressIndex is the first hex digit of
            // the record address, so records addressed 0x2000 to 0x2FFF are never sent.
            var programBinaryLines= from f in LinqToTextReader.AsEnumerable(reader).AsParallel()
                             where intelHexRecordInfo.Length(f) != 0 && f[intelHexRecordInfo.AddressIndex] != '2'
                             orderby intelHexRecordInfo.Address(f)
                             select f;
            // Materialised so the total is known before sending. The orderby makes the sent order
            // follow record address even though the query runs in parallel.
            var programLineArray = programBinaryLines.ToArray();
            int count = programLineArray.Length; 
            int percentComplete = 0;

            foreach (string line in programLineArray)
            {
                sp.transmitCommand(line);
                // The value is truncated toward zero: with 3 records, the bar reads 33, 66, then
                // 100. An empty file skips the loop, so there is no division by zero, and only the
                // EOF record is sent.
                programPercentDone = (int)(100f * ++percentComplete / count);
            }
            sp.transmitCommand(intelHexRecordInfo.EOFRecord);
        }
        /// <summary>
        /// Builds three lazy queries, and all of them, including reading from the port, run when
        /// Count enumerates the join. The result is true when no address found on both sides holds
        /// differing data.
        /// </summary>
        protected bool verifyFlash(StreamReader reader, xtrSerialPort sp)
        {
            // This is a static field, so the value is shared by every SerialFlashReader use in the
            // process and is replaced by each verification.
            SerialFlashReader._fu = this;

            // file stream
            reader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            // The same records as programFlash sends: those addressed 0x2000 to 0x2FFF were not
            // programmed, so they are not compared.
            var hexAddrsGroup =  from line in LinqToTextReader.AsEnumerable(reader).AsParallel()
                                    where intelHexRecordInfo.Length(line) != 0 && line[intelHexRecordInfo.AddressIndex] != '2'
                                    select new {Address= intelHexRecordInfo.Address(line),
                                                Data = hexConverter.DataCompressor(line.Substring(intelHexRecordInfo.DataIndex, intelHexRecordInfo.Length(line)*2))};

            // Spreads each record into one item per element of its Data. A record at 0x0100 with
            // four elements gives addresses 0x0100 to 0x0103.
            var brokenMemoryHex = from grp in hexAddrsGroup
                                  from data in grp.Data.Select((elem, index) => new { Address = (grp.Address+index), Data= elem })
                                  select data;

            // Each line read from the device is split at the first '='. The text before it is
            // parsed as a hex address, so "01A0=…" gives 0x01A0 = 416; the text after it goes
            // through the same DataCompressor as the file data. A line with no '=' makes Substring
            // throw.
            var serialAddrsGroup = from serial_line in SerialFlashReader.AsEnumerable(sp).AsParallel()
                                   select new { Address= ushort.Parse(serial_line.Substring(0, serial_line.IndexOf('=')), System.Globalization.NumberStyles.HexNumber), 
                                                Data=hexConverter.DataCompressor(serial_line.Substring(serial_line.IndexOf('=')+1))};

            var brokenSerialHex = from grp in serialAddrsGroup
                                  from data in grp.Data.Select((elem, index) => new { Address = (grp.Address + index), Data = elem })
                                  select data;

            // This is an inner join, so addresses present on only one side are never compared. An
            // address that appears twice on either side is compared once for each pairing.
            var validatedMemory = brokenMemoryHex.Join(inner: brokenSerialHex,
                                                         outerKeySelector: (hex) => hex.Address,
                                                         innerKeySelector: (serial) => serial.Address,
                                                         resultSelector: (hex, serial) => new { hex=hex, serial=serial }).
                                               Where (b=>b.hex.Data != b.serial.Data).
                                               Select (b=>b.serial.Address).
                                               Count()==0;
            return validatedMemory;
        }
        /// <summary>
        /// Maps the two digits of an old-style file name to a 2.x version string.
        /// </summary>
        public string convertOldFormatToVersion(string extension)
        {
            string retVal;
            uint ext = uint.Parse(extension);

            // For example, "12" gives 2*12-5 = 19, so "2.19", and "13" gives "2.21". A result
            // below 10 gives one minor digit: "04" gives 3, so "2.3", which parses as 2.30. In an
            // unchecked build, values below 3 wrap around in uint arithmetic.
            ext = (2 * ext) - 5;

            retVal = string.Format("2.{0}", ext);
            return retVal;
        }

        /// <summary>
        /// Takes the version from the file name alone; the file's content is not read.
        /// </summary>
        public decimal getHexFileVersionNumber()
        {
            FileInfo fi;
            string versionString;
            decimal version;
            string fileName;
            // Matches names ending in digit, 'p', two digits, ".hex": "fw_2p23.hex" gives "2.23".
            // The match is case-sensitive, so ".HEX" fails.
            Regex r = new Regex(@".*(?<version_major>\d)p(?<version_minor>\d\d)\.hex$");
            // Matches the fixed prefix, '-', two digits, then ".hex". The two digits are converted
            // by convertOldFormatToVersion.
            Regex rOld = new Regex(@"4370370-(?<version>\d\d)\.hex$");

            fi = new FileInfo(hexFileName);

            fileName = fi.Name;

            Match oldMatch = rOld.Match(fileName);
            Match matches = r.Match(fileName);

            // The old pattern is tried first, so a name matching both takes the old conversion.
            if (oldMatch.Success)
            {
                versionString = convertOldFormatToVersion(oldMatch.Groups["version"].Value);
            }
            else if (matches.Success)
            {
                versionString = string.Format("{0}.{1}", matches.Groups["version_major"].Value,
                    matches.Groups["version_minor"].Value);
            }
            else
            {
                throw new NotSupportedException("This version of the hex file is not supported.");
            }
            // The invariant culture keeps '.' as the decimal point whatever the machine's regional
            // settings are.
            version = decimal.Parse(versionString, CultureInfo.InvariantCulture);
            return version;
        }

        /// <summary>
        /// Accepts 2.21 through 3.00 inclusive; any version outside that range throws.
        /// checkFirmwareVersion passes the device's version here, not the file's.
        /// </summary>
        public void checkHexFileVersionRange(decimal version)
        {
            if (version < 2.21m)
            {
                throw new NotSupportedException(string.Format("Only hex file versions greater than or equal to {0} may be loaded.",
                    2.21m));
            }
            if (version > 3.00m)
            {
                throw new NotSupportedException(string.Format("Only hex file versions less than or equal to {0} may be loaded",
                    3.00m));
            }
        }
        /// <summary>
        /// Needs an open port. Each failed check throws NotSupportedException before adjustFlash
        /// runs, so a remap happens only after every check has passed.
        /// </summary>
        public void checkFirmwareVersion(xtrSerialPort sp)
        {
            // Set 500ms wait time between read and write commands
            TimeSpan delayBetweenSerialCommands = TimeSpan.FromMilliseconds(500);
            // Commands in this method end with "\r"; enterIAPMode later switches the same property
            // to "\n".
            sp.NewLine = "\r";

            sp.WriteLine("*ADR 1");
            System.Threading.Thread.Sleep(delayBetweenSerialCommands);

            // Read after *ADR has been sent, so a file name that is not supported throws only once
            // the device has already been addressed.
            decimal hexVersion=getHexFileVersionNumber();

            string identifier = sp.sendSCPICommand("*IDN?");

            // The response must hold comma-separated fields. For "M,X,S,2.23,D", the groups give
            // manufacturer M, model X, serial S, version "2.23" and the last field D.
            Regex r = new Regex(@"(?<manufacturer>.*),\s?(?<model>.*),\s?(?<serial_number>.*),\s?(?<version>\d+.\d+).*,\s?(?<date>.*)");

            Match matches = r.Match(identifier);

            if (!matches.Success)
            {
                throw new NotSupportedException(String.Format("Firmware versions before {0} are not supported by the flash updater.",
                    mimimumFlashVersionSupported));
            }

            // The raw text is kept for adjustFlash, whose switch matches exact strings; the
            // decimal below is used only for the comparisons.
            string version = matches.Groups["version"].Value;
            decimal firmwareVersion = Decimal.Parse(version, CultureInfo.InvariantCulture);

            if (firmwareVersion < decimal.Parse(mimimumFlashVersionSupported, CultureInfo.InvariantCulture))
            {
                throw new NotSupportedException(String.Format("Firmware versions before {0} are not supported by the flash updater.",
                    mimimumFlashVersionSupported));
            }

            // Together with the check above, this makes the firmware version at least 2.21 and at
            // most 3.00.
            checkHexFileVersionRange(firmwareVersion);

            // Equal versions pass, so the same hex file can be loaded onto the same firmware
            // again.
            if (firmwareVersion > hexVersion)
            {
                throw new NotSupportedException(string.Format("hex file version ({0}) is less than current firmware version({1}).",
                    hexVersion, firmwareVersion));
            }

            // Every check has passed: move the EEPROM of older firmware to the new layout before
            // the flash is rewritten.
            adjustFlash(version, sp);
        }
        /// <summary>
        /// "2.14", "2.19" and "2.21" run the remap and "2.23" does nothing. Any other text is
        /// parsed: 2.14 or lower throws, and a higher value such as "2.22" passes with no remap.
        /// </summary>
        private void adjustFlash(string version, xtrSerialPort sp)
        {
            switch (version)
            {
                case "2.14":
                    adjust_2_19_firmware(sp);
                    break;
                case "2.19":
                    adjust_2_19_firmware(sp);
                    break;
                case "2.21":
                    adjust_2_19_firmware(sp);
                    break;
                case "2.23":
                    break;
                default:
                    // Parsing uses the invariant culture, so the default branch reads versions the
                    // same way as checkFirmwareVersion.
                    decimal v = decimal.Parse(version, CultureInfo.InvariantCulture);
                    if (v <= decimal.Parse("2.14", CultureInfo.InvariantCulture))
                    {
                        throw new NotSupportedException("Firmware can only be ugraded from version 2.19 using this updater.");
                    }
                    break;
            }
        }
        /// <summary>
        /// The remapper is built on the same port before the password command, then works only
        /// after the 500 ms pause.
        /// </summary>
        private void adjust_2_19_firmware(xtrSerialPort sp)
        {
            FlashRemapper_219 flashRemapper = new FlashRemapper_219(sp);

            // The value is sent in quotes, using the newline that checkFirmwareVersion set.
            sp.WriteLine("SYST:PASS \"XTX_PROG\"");
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));

            flashRemapper.RemapFlash();
        }

        /// <summary>
        /// Sends the upgrade command and then only waits; no reply is read, so success is not
        /// checked here.
        /// </summary>
        public void enterIAPMode(xtrSerialPort sp)
        {
            // Set 500ms wait time between read and write commands
            TimeSpan delayBetweenSerialCommands = TimeSpan.FromMilliseconds(500);
            // Unlike checkFirmwareVersion's "\r", this command ends with "\n".
            sp.NewLine = "\n";

            sp.WriteLine("syst:gpibupgrade");
            System.Threading.Thread.Sleep(delayBetweenSerialCommands);

            // The two sleeps give a 1 s pause in total before the caller starts sending records.
            System.Threading.Thread.Sleep(delayBetweenSerialCommands);

        }

        /// <summary>
        /// Starts the update. It creates and opens sp, shows the bars, enters IAP mode and sends
        /// the erase records. The port is left open for programFlash() and verifyFlash().
        /// </summary>
        public void eraseFlash()
        {
            // Open the text file using a stream reader.
            FileInfo fi;
            // FileInfo errors are rethrown with plainer messages, keeping the original as the
            // inner exception. ArgumentNullException must be caught before ArgumentException, its
            // base class, or the catch clauses would not compile.
            try
            {
                fi = new FileInfo(hexFileName);
            }
            catch (ArgumentNullException error)
            {
                throw new ArgumentNullException("The programming file name is empty", error);
            }
            catch (System.Security.SecurityException error)
            {
                throw new System.Security.SecurityException("Don't have the required permission to open file", error);
            }
            catch (ArgumentException error)
            {
                throw new System.ArgumentException("File name is empty, contains spaces, or illegal characters", error);
            }
            catch (UnauthorizedAccessException error)
            {
                throw new UnauthorizedAccessException("Access to programming file is denied", error);
            }
            catch (System.IO.PathTooLongException error)
            {
                throw new System.IO.PathTooLongException("The specified pathname, filename, or both are too long and cannot be supported by the operating system", error);
            }
            catch (NotSupportedException error)
            {
                throw new NotSupportedException("The pathname or file contains a (:) colon character", error);
            }


            // A port left open by an earlier run that failed is closed before it is replaced.
            sp?.Close();

            // Open serial port
            try
            {
                // If baudRate is above 65535, the ushort cast wraps it; see the baudRate property.
                sp = new xtrSerialPort(comPort, (ushort)baudRate);
            }
            catch (System.IO.IOException error)
            {
                throw new System.IO.IOException("Could not open the serial port", error);
            }

            // The bars are shown and reset to 0 before the port opens, so an exception thrown
            // afterwards leaves them visible.
            displayStatusBars(Visibility.Visible);

            // The reader is closed on leaving this block; the port is not.
            using (StreamReader reader = fi.OpenText())
            {
                try
                {
                    // Port errors are mapped to the program's own exception types.
                    // ArgumentOutOfRangeException is caught before ArgumentException because it
                    // derives from it.
                    sp.Open();
                }
                catch (UnauthorizedAccessException error)
                {
                    throw new SlaveGPIBSerialPortUnauthorizedAccessException("Access to port is forbidden or port is currently in use", error);
                }
                catch (ArgumentOutOfRangeException error)
                {
                    throw new SerialPortArgumentOutOfRangeException("One or more properties for the serial port are invalid", error);
                }
                catch (ArgumentException error)
                {
                    throw new SerialPortArgumentException("File type of the serial port is not supported or the name does not begin with \"COM\"", error);
                }
                catch (System.IO.IOException error)
                {
                    throw new SerialPortIOException("Error while attempting to open the serial port", error);
                }
                // IAP mode is entered first, so the erase records arrive while the device is ready
                // for them.
                enterIAPMode(sp);

                eraseFlash(reader, sp);
            }
        }
        /// <summary>
        /// Resets and shows the bars, then streams the file through the port that eraseFlash() left
        /// open. If eraseFlash() has not run and sp is null, the first send fails.
        /// </summary>
        public void programFlash()
        {
            FileInfo fi;
            try
            {
                fi = new FileInfo(hexFileName);
            }
            catch (ArgumentNullException error)
            {
                throw new ArgumentNullException("The programming file name is empty", error);
            }
            catch (System.Security.SecurityException error)
            {
                throw new System.Security.SecurityException("Don't have the required permission to open file", error);
            }
            catch (ArgumentException error)
            {
                throw new System.ArgumentException("File name is empty, contains spaces, or illegal characters", error);
            }
            catch (UnauthorizedAccessException error)
            {
                throw new UnauthorizedAccessException("Access to programming file is denied", error);
            }
            catch (System.IO.PathTooLongException error)
            {
                throw new System.IO.PathTooLongException("The specified pathname, filename, or both are too long and cannot be supported by the operating system", error);
            }
            catch (NotSupportedException error)
            {
                throw new NotSupportedException("The pathname or file contains a (:) colon character", error);
            }

            // Resetting here sets programPercentDone back to 0 before the new progress starts.
            displayStatusBars(Visibility.Visible);
            using (StreamReader reader = fi.OpenText())
            {
                // Uses the shared sp property, not a new port.
                programFlash(reader, sp);
            }
           
        }
        /// <summary>
        /// Compares the device's flash with the hex file, then closes the port opened by
        /// eraseFlash and hides the bars.
        /// </summary>
        /// <returns>True when no byte read back differs from the file.</returns>
        public bool verifyFlash()
        {
            // Open the text file using a stream reader.
            FileInfo fi;
            try
            {
                fi = new FileInfo(hexFileName);
            }
            catch (ArgumentNullException error)
            {
                throw new ArgumentNullException("The programming file name is empty", error);
            }
            catch (System.Security.SecurityException error)
            {
                throw new System.Security.SecurityException("Don't have the required permission to open file", error);
            }
            catch (ArgumentException error)
            {
                throw new System.ArgumentException("File name is empty, contains spaces, or illegal characters", error);
            }
            catch (UnauthorizedAccessException error)
            {
                throw new UnauthorizedAccessException("Access to programming file is denied", error);
            }
            catch (System.IO.PathTooLongException error)
            {
                throw new System.IO.PathTooLongException("The specified pathname, filename, or both are too long and cannot be supported by the operating system", error);
            }
            catch (NotSupportedException error)
            {
                throw new NotSupportedException("The pathname or file contains a (:) colon character", error);
            }

            displayStatusBars(Visibility.Visible);
            bool verified;
            using (StreamReader reader = fi.OpenText())
            {
                // The port is closed and the bars are hidden only after verification, whose
                // result is returned last.
                verified = verifyFlash(reader, sp);
            }

            // If Close throws, the mapped exception leaves before the bars are hidden and before
            // the result is returned.
            try
            {
                sp.Close();
            }
            catch (InvalidOperationException error)
            {
                throw new SlaveGPIBSerialPortInvalidOperationException("Attempting to close an open serial port", error);
            }

            // Hide Status bars when done
            displayStatusBars(Visibility.Hidden);

            return verified;
        }


        /// <summary>
        /// Raises the event only when a handler is attached, passing the name given by the caller.
        /// </summary>
        private void notifyPropertyChanged(string text)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(text));
            }
        }

        #endregion

        /// <summary>
        /// Shared by the erase, program and verify stages: eraseFlash() closes any earlier port and
        /// replaces it, and verifyFlash() closes it.
        /// </summary>
        public xtrSerialPort sp { get; set; }
    }
    
}
