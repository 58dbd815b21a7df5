/*
 * Builds a get-message-options structure with defaults in the constructor, then exposes match
 * options, options and wait interval as read-write properties and the resolved queue name as
 * read-only output.
 */
using IBM.WMQ;

namespace MQ
{
    public class MQGetMessageOptions : MQBaseObject
    {

        /// <summary>
        /// Every property reads and writes this one structure in place, with no validation of the
        /// values set.
        /// </summary>
        internal MQBase.MQGMO mqGMO = new MQBase.MQGMO();

        #region Construction

        public MQGetMessageOptions()
        {

            mqGMO.strucId = new char[4];
            
            // Fill in the ones that are fixed for every instance
            
            mqGMO.strucId[0] = 'G';
            mqGMO.strucId[1] = 'M';
            mqGMO.strucId[2] = 'O';
            mqGMO.strucId[3] = ' ';

            mqGMO.version = 3;

            // By default the get waits, and the interval set below places no time limit on that
            // wait.
            mqGMO.options = MQC.MQGMO_WAIT;

            mqGMO.waitInterval = MQC.MQWI_UNLIMITED;

            mqGMO.signal1 = 0;
            mqGMO.signal2 = 0;
            mqGMO.resolvedQName = new byte[MQC.MQ_Q_NAME_LENGTH];

            // Message ID and correlation ID are both matched by default.
            mqGMO.matchOptions = MQC.MQMO_MATCH_MSG_ID | MQC.MQMO_MATCH_CORREL_ID;

            mqGMO.groupStatus = (byte)' ';
            mqGMO.segmentation = (byte)' ';
            mqGMO.reserved1 = (byte)' ';
            mqGMO.msgToken = new byte[MQC.MQ_MSG_TOKEN_LENGTH];
            mqGMO.returnedLength = MQC.MQRL_UNDEFINED;
        }
        #endregion


        public int MatchOptions
        {
            get { return mqGMO.matchOptions; }
            set { mqGMO.matchOptions = value; }
        }

        public int Options
        {
            get { return mqGMO.options; }
            set { mqGMO.options = value; }
        }

        public int WaitInterval
        {
            get { return mqGMO.waitInterval; }
            set { mqGMO.waitInterval = value; }
        }

        // Output
        public string ResolvedQueueName
        {
             // Decodes the fixed-length byte buffer as ASCII over the full queue-name length.
             get {return MQBase.ASCIIBufferToString(mqGMO.resolvedQName,MQC.MQ_Q_NAME_LENGTH);}
        }

    }
}
