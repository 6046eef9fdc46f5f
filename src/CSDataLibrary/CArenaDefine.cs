/*
 * Serializable record of one arena configuration entry: its term, tier, point thresholds, and
 * reset time and cost values.
 */
using UnityEngine;

namespace CSDataLibrary
{
    [System.Serializable]
    public class CArenaDefine
    {
        /// <summary>
        /// Explicit values fix each tier's integer order, rising from UNRANK at 0 to TITANIUM at 6.
        /// </summary>
        public enum ARENA_TIER	// 아레나 등급                                                      
        {                                                                       
            UNRANK	= 0,               
		    LINEN	= 1,		// 린넨                    
		    LEATHER	= 2,		// 가죽
		    IRON	= 3,		// 강철                     
		    CHROME	= 4,		// 크롬
		    INOX	= 5,		// 인녹스
		    TITANIUM= 6,		// 티타늄
        };        

        public int          ArenaTerm;
        public ARENA_TIER   ArenaClass;
        public int          UpPoint;
        public int          StayPoint;
        public int          ResetPoint;
        public int          ResetPointPC;
        public int          ArenaETime;
        public int          ResetTime;
        public int          ResetCash;
    }
}
