using System.Collections;


namespace Almevex.Event.Parser
{
	internal class FieldTypeFormatHelper
	{
        public FieldTypeFormatHelper()
		{
			selfRefObjects = new Hashtable();
			selfRefIndex = 0;
        }

        public int rdIncSelfRefIndex()
		{
			return selfRefIndex++;
		}

        public Hashtable getSelfRefObjects()
		{
			return selfRefObjects;
		}

        private Hashtable selfRefObjects;
        private int selfRefIndex;
	}
}
