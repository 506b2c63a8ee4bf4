/*
 * Plain message shape with an ID, a title and a body as public fields for XML serialization.
 */
namespace TcpCom
{
    public class Message 
	{

        public int MsgID;
        public string MsgTitle;
        public string MsgBody;

    }

}
