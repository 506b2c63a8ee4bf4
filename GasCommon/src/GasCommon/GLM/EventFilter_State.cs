/*
 * Filters a stream of GLM messages, letting each one through except the second data-and-attributes
 * pair that follows a data message marked with a null state. Pass must be called once per message,
 * in arrival order, because each call advances the private state that decides the next answer. A
 * null-state data message always passes and restarts the sequence. Any message out of the expected
 * order passes and resets the filter to its start.
 */
using System;

namespace GasCommon.GLM
{
    public class EventFilter_State
    {
        /// <summary>
        /// Position in the sequence: 0 is the start, 1 follows null-state data, 2 follows data, 3
        /// follows that data's attributes, and 4 follows a dropped data message.
        /// </summary>
        private int state;
        public EventFilter_State()
        {
            state = 0;
        }

        public bool Pass(object msgIn)
        {
            // Matching is on the exact runtime type name, so a derived type counts as neither
            // GLMSendData nor GLMSendAttributes, and a null msgIn throws here.
            String inType = msgIn.GetType().Name;
            // The && short-circuits, so the cast runs only after the name check has confirmed a
            // GLMSendData.
            bool nullState = (inType == nameof(GLMSendData)) && ((GLMSendData)msgIn).stateNull;
            switch (state)
            {
                case 0:
                    {
                        //support the following sequences.
                        // Data(mark with null state)
                        //Data(mark with not_null state), attributes, Data, attributes
                        if (nullState == true)
                        {
                            state = 1;
                            return true;
                        }
                        else
                        {
                            state = 0;
                            return true;
                        }
                    }
                case 1:
                    {
                        if (nullState == true)
                        {
                            state = 1;
                            return true;
                        }
                        else if (inType == nameof(GLMSendData))
                        {
                            state = 2;
                            return true;
                        }
                        else
                        {
                            state = 0;
                            return true;
                        }
                    }
                case 2:
                    {
                        if (nullState == true)
                        {
                            state = 1;
                            return true;
                        }
                        else if (inType == nameof(GLMSendAttributes))
                        {
                            state = 3;
                            return true;
                        }
                        else
                        {
                            state = 0;
                            return true;
                        }
                    }
                case 3:
                    {
                        if (nullState == true)
                        {
                            state = 1;
                            return true;
                        }
                        else if (inType == nameof(GLMSendData))
                        {
                            // This is the second data message after the attributes: for null-Data,
                            // Data, Attributes, Data, this fourth message is dropped.
                            state = 4;
                            return false;
                        }
                        else
                        {
                            state = 0;
                            return true;
                        }
                    }
                case 4:
                    {
                        if (nullState == true)
                        {
                            state = 1;
                            return true;
                        }
                        else if (inType == nameof(GLMSendAttributes))
                        {
                            // Attributes paired with the dropped data are dropped too, and the
                            // filter goes back to its start state.
                            state = 0;
                            return false;
                        }
                        else
                        {
                            // Anything other than attributes here ends the dropping early; the
                            // message passes.
                            state = 0;
                            return true;
                        }
                    }
                // Any other state value is handled the same way as the start state.
                default:
                    {
                        if (nullState == true)
                        {
                            state = 1;
                            return true;
                        }
                        else
                        {
                            state = 0;
                            return true;
                        }
                    }
            }
        }
    }
}
