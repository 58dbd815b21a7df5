    /// <summary>
    /// An empty public class whose only member is a parameterless constructor with an empty body.
    /// </summary>
    public class MQUnusedTwo

    {

	public MQUnusedTwo()

	{

	}



    } /* MQUnusedTwo */
