/*
 * Event argument that hands a single STM32_Parameter_Base object to event handlers; the object is
 * set once in the constructor and exposed read-only.
 */
using System;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD
{
    public class Command_Interface_ParameterArgs : EventArgs
    {
        private STM32_Parameter_Base    _parameter;

        public Command_Interface_ParameterArgs(STM32_Parameter_Base Parameter)
        {
            _parameter  = Parameter;
        }

        public STM32_Parameter_Base Parameter
        {
            get
            {
                return _parameter;
            }
        }
    }
}
