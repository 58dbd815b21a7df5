namespace MQ
{
	/// <summary>
	/// Base of the message and of the message options classes.
	/// </summary>
	public class MQBaseObject
	{
	}
}
