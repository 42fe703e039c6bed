/*
 * Drives a serial-port flash upgrade of a slave device from a text file, exposing progress and
 * status to a WPF view through PropertyChanged. A caller first checks okToStart or getErrorText,
 * then calls programFlash, which opens the port, sends an upgrade, version and erase sequence,
 * then streams the file line by line while updating slavePercentDone. Setting cancelOperation is
 * noticed at checkForCancelation calls, which run cleanUp and throw cancellationException. cleanUp
 * closes the port and resets progress, visibility and the cancel flag, so the same instance can be
 * run again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Windows;
using System.ComponentModel;
using System.IO;

namespace MineNo
{
    public class FlashLoader : INotifyPropertyChanged
    {
        /// <summary>
        /// Setting Idle to true here also sets Programming to false: _Idle starts as false, so the
        /// setter sees a change and raises both notifications.
        /// </summary>
        public FlashLoader(string SlaveFile, string comPort)
        {
            this.Idle = true;
            this.slaveFile = SlaveFile;
            this.slavePercentDone = 0;
            this.slaveStatusVisible = Visibility.Hidden;

            this.comPort = comPort;

            this.cancelOperation = false;
            this.programmingSlave = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private JALVOVEXSerialPort serialPort {get;set;}
        private void notifyPropertyChanged(String text)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(text));
            }
        }

        /// <summary>
        /// cleanUp runs before the throw, so the port is closed and cancelOperation is already
        /// reset to false when the caller catches cancellationException.
        /// </summary>
        private void checkForCancelation()
        {
            if (cancelOperation)
            {
                this.cleanUp();
                throw (new cancellationException());
            }
        }
        #region properties
        #region local variable declarations
        
        private bool _Idle;
        private bool _Programming;
        private bool _ProgrammingSlave;

        private string _SlaveFile;


        private string _comPort; 


        private Visibility _slaveStatusVisible;

        private int _SlavePercentDone;
        #endregion

        /// <summary>
        /// Programming has no setter of its own; it is always kept as the inverse of Idle and
        /// announced alongside it.
        /// </summary>
        public bool Idle
        {
            get { return this._Idle; }
            set
            {
                if (this.Idle != value)
                {
                    this._Idle = value;
                    this._Programming = !value;
                    notifyPropertyChanged("Idle");
                    notifyPropertyChanged("Programming");
                }
            }
        }

        public bool Programming
        {
            get { return _Programming; }
        }
        
        public string slaveFile
        {
            get { return this._SlaveFile; }
            set
            {
                if (this._SlaveFile != value)
                {
                    this._SlaveFile = value;
                    notifyPropertyChanged("slaveFile");
                }
            }
        }

        public int slavePercentDone
        {
            get { return _SlavePercentDone; }
            set {
                if (this._SlavePercentDone != value)
                {
                    this._SlavePercentDone = value;
                    notifyPropertyChanged("slavePercentDone");
                }
            } 
        }

        public string comPort
        {
            get { return _comPort; }
            set {
                if (this._comPort != value)
                {
                    this._comPort = value;
                    notifyPropertyChanged("comPort");
                }
            }
        }
        public Visibility slaveStatusVisible
        {
            get { return _slaveStatusVisible; }
            set {
                if (this._slaveStatusVisible != value)
                {
                    this._slaveStatusVisible = value;
                    notifyPropertyChanged("slaveStatusVisible");
                }
            }
        }

        public bool programmingSlave
        {
            get { return this._ProgrammingSlave; }
            set
            {
                if (this._ProgrammingSlave != value)
                {
                    this._ProgrammingSlave = value;
                    notifyPropertyChanged("programmingSlave");
                }
            }

        }
        
        
        #endregion

        #region program flash

        /// <summary>
        /// The port is both opened and used for programming at normalBaudRate.
        /// </summary>
        const int normalBaudRate = 19200;
        const int bootLoaderBaudRate = 115200;

        /// <summary>
        /// The status area is shown only when the slave is being programmed. Cancellation is
        /// checked before and after opening the port, and cleanUp runs after programSlave returns
        /// normally.
        /// </summary>
        public void programFlash()
        {
            if (programmingSlave)
            {
                slaveStatusVisible = Visibility.Visible;
            }
            else
            {
                slaveStatusVisible = Visibility.Hidden;
            }
            checkForCancelation();
            this.openSerialPort();
            checkForCancelation();
            if (programmingSlave)
            {
                this.programSlave();
            }
            this.cleanUp();

        }
        

        /// <summary>
        /// The order matters: the upgrade command and version query come first, the read consumes
        /// input up to the 0x0C byte, and the erase must be acknowledged before any file line is
        /// sent.
        /// </summary>
        void programSlave()
        {
            serialPort.BaudRate = normalBaudRate;
            serialPort.Write("SYST01:UPGRADE\r");
            serialPort.sendMessageCharacterByCharacter("#01vers\r");
            serialPort.ReadTo(Encoding.ASCII.GetString(new byte[] { 0x0C }));
            serialPort.sendAndWaitForAck("#01erase\r", "#01erase\r\n!");

            this.processSlaveFile();
        }       

        private void processSlaveFile()
        {
            
            string newLine, responseExpected;
            decimal denominator;
            String inputString;
            using (StreamReader sr = File.OpenText(slaveFile))
            {
                StringBuilder strBuilder = new StringBuilder(100);
                // denominator is one percent of the file length in bytes. For a 5000-byte file it
                // is 50, so a stream position of 2500 gives 50 percent.
                denominator = (decimal)sr.BaseStream.Length / 100;
                while (!sr.EndOfStream)
                {
                    strBuilder.Clear();
                    strBuilder.Append("@01");
                    // Cancellation is checked before every line, so a cancel request stops the
                    // transfer between lines rather than partway through one.
                    try
                    {
                        this.checkForCancelation();
                        // try to read a line
                        inputString = sr.ReadLine();
                    }
                    catch (System.OutOfMemoryException)
                    {
                        throw new MineNo.SlaveFileRanOutOfReadMemory();
                    }
                    catch (System.IO.IOException)
                    {
                        throw new MineNo.SlaveFileIOError();
                    }
                    strBuilder.Append(inputString);
                    responseExpected = strBuilder.ToString() + "\r\n +\r\n";

                    strBuilder.Append("\n\r");
                    newLine = strBuilder.ToString();
                    // special case for the end-of-file record
                    if (newLine.Equals("@01:00000001FF\n\r"))
                    {
                        // The end-of-file line is paired with its echo alone, without the " +"
                        // suffix that other lines carry.
                        responseExpected = "@01:00000001FF\r\n";
                    }

                    serialPort.sendAndWaitForAck(newLine, responseExpected);

                    slavePercentDone = (int)(sr.BaseStream.Position / denominator);
                }
            }
        }

        /// <summary>
        /// An IOException while constructing the port and the two listed exceptions from Open are
        /// rethrown as application exceptions. Any other exception propagates unchanged.
        /// </summary>
        private void openSerialPort()
        {
            try
            {
                serialPort = new JALVOVEXSerialPort(comPort, normalBaudRate);
            }
            catch (System.IO.IOException)
            {
                throw new MineNo.SerialPortOpenException();
            }

            try
            {
                serialPort.Open();
            }
            catch (System.UnauthorizedAccessException)
            {
                throw new MineNo.SlaveSerialPortUnauthorizedAccessException();
            }
            catch (System.InvalidOperationException)
            {
                throw new MineNo.SlaveSerialPortInvalidOperationException();
            }
            catch (Exception)
            {
                // we had a problem
                throw;   
            }
        }

        #endregion 

        /// <summary>
        /// If Close throws, SerialPortFailedToClose is raised and the progress, cancel flag and
        /// visibility resets below are skipped. With no port, or a closed one, only the resets run.
        /// </summary>
        public void cleanUp()
        {
            if (serialPort != null)
            {
                 if (serialPort.IsOpen)
                {
                    try
                    {
                        serialPort.Close();
                    }
                    catch
                    {
                        throw new MineNo.SerialPortFailedToClose();
                    }
                }
            }

            this.slavePercentDone = 0;            
            this.cancelOperation = false;
            slaveStatusVisible = Visibility.Hidden;
            
            
            return;
        }

        /// <summary>
        /// When slave programming is off, the file is not checked at all, so this returns true.
        /// </summary>
        public bool fileNamesAreValid()
        {

            //  Is the slave hex file specified and does it exist?
            return (!programmingSlave || File.Exists(slaveFile));
        }

        public bool atLeastOneTaskToPerform()
        {
            return (programmingSlave);
        }
        public bool okToStart()
        {
            return (this.fileNamesAreValid() && atLeastOneTaskToPerform());
        }
        /// <summary>
        /// Adds one message for each condition that okToStart requires and that fails, so an empty
        /// list matches okToStart returning true.
        /// </summary>
        private ArrayList getErrorList()
        {
            ArrayList errors = new ArrayList();

            if (programmingSlave)
            {
                if (!File.Exists(slaveFile))
                {
                    errors.Add("The slave programming file doesn't exist or is illegal.");
                }
            }

            if (!atLeastOneTaskToPerform())
            {
                errors.Add("At least one of the check boxes for master and slave programming must be checked");
            }

            return errors;

        }
        /// <summary>
        /// Two or more errors are numbered one per line, for example "1) A\n2) B". The trailing
        /// newline added after the last item is removed.
        /// </summary>
        public string getErrorText()
        {
            ArrayList errors = getErrorList();

            if (errors.Count == 0)
            {
                return string.Empty;
            }
            else if (errors.Count == 1)
            {
                return (string)errors[0];
            }
            else
            {
                StringBuilder returnString = new StringBuilder();

                for (UInt16 i = 0; i != errors.Count; i++)
                {
                    returnString.AppendFormat("{0}) {1}\n", i + 1, errors[i]);
                }

                returnString.Remove(returnString.Length - 1, 1);

                return returnString.ToString();
            }


        }


        /// <summary>
        /// This flag is checked only at checkForCancelation calls in programFlash and before each
        /// file line, and cleanUp clears it.
        /// </summary>
        public bool cancelOperation { get; set; }
    }
}
