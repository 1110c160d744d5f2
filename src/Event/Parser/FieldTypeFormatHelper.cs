/*
 * Holds state for one back-reference formatting pass: a table from each formatted object to its
 * index, and a counter handing out indexes from 0.
 */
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

        public int NextSelfRefIndex()
		{
			return selfRefIndex++;
		}

        public Hashtable GetSelfRefObjects()
		{
			return selfRefObjects;
		}

        private Hashtable selfRefObjects;
        private int selfRefIndex;
	}
}
