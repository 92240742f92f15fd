/*
 * Carries one eSTM32Commands value as event data; the constructor sets it and the read-only
 * Parameter property returns it unchanged.
 */
namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    #region NameSpaces

    using System;

    #endregion

    #region Command_Interface_CommandArgs

    public class Command_Interface_CommandArgs : EventArgs
    {
        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        private eSTM32Commands _command;

        public Command_Interface_CommandArgs(eSTM32Commands Command)
        {
            _command = Command;
        }

        public eSTM32Commands Parameter
        {
            get { return _command; }
        }
    }

    #endregion
}
