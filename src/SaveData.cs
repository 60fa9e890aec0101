using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Parse;

namespace Alritix.AOM
{
	[Serializable]
	public class SaveData
	{
		/* ---------------- State ----------------- */
		public string playerName;
		public double golds					= 0;		// overflow prone
		public int diamonds;
		public int relics					= 0;
		
		public int stage;
		public int wave;
		public bool tutorialCompleted		= false;	// Have tutorial completed?
		
		public List<int> avatarSkillList 	= new List<int>();	// ID list of skills currently equipped  by player avatar.

		public int avatarLevel;
		public string pp_ReviveTime;
		public List<int> heroList 			= new List<int>();	// ID list of hero units player currently own.
		/// <summary>
		/// Indexed in step with heroList, so both lists must keep the same length and order.
		/// </summary>
		public List<bool> aliveHeroList		= new List<bool>();	// which hero in heroList is alive (all alive when get hired).
		/// <summary>
		/// Keys are hero IDs; this Dictionary type and its entries must stay in the binder's
		/// allow-list.
		/// </summary>
		public IDictionary<int, DateTime> heroReviveTimeList = new Dictionary<int, DateTime> ();	// ID list of dead hero with revive time until
		public List<int> heroPassiveList   	= new List<int>();	// ID list of hero passive item who player currently equiped.
			
		public List<int> artifactOrderList	= new List<int>(); 	// ordering
		public List<int> artifactList 		= new List<int>();	// ID list of artifacts players currently acquired.

		public List<int> moespiritList 		= new List<int>();	// ID list of girls that have been succesfully captured.
		public List<int> girlStatusList		= new List<int>();	// status of each girls
			
		public List<int> girlExpList		= new List<int>();	// exp of each girls
		public List<int> girlReachedBreakLevelList = new List<int>();	// if player have not reached break level for girl, she can't level up past 20.
		
		public List<int> achievementList	= new List<int>();
		
		public int touchCredit;
		public int touchCredit_Max;
		public double lastTouch; 
		public int creditRechargeTime;
		public string pp_FBInvitedList;
		
		/* ------- Temporary In App Gift States ------- 
		 * These keys are for special offer.
		 */
		
		public bool key001Purchased			= false;
		public bool key002Purchased			= false;
		public bool key003Purchased			= false;
		public bool key004Purchased			= false;
		public bool key005Purchased			= false;
		public bool key006Purchased			= false;
	
		public bool pvpGiftKey001Purchased	= false;
		public bool pvpGiftKey002Purchased	= false;
		
		public bool goldPackPurchased		= false;
		public bool silverPackPurchased		= false;
		public bool bronzePackPurchased		= false;
 	
 		/* -------- Callenge States  ------- */
		
		public double inviteFriends			= 0;
		public double reachHighestStage		= 0;
		public double collectRelic 			= 0;
		public double tap					= 0;
		public double collectGold			= 0;
		public double killMonster			= 0;
		public double ownArtifact			= 0;
		
		public double reachHeroDPS			= 0;
		public double killBoss				= 0;
		public double prestige				= 0;
		public double lostGoldFromPrestige	= 0;
		public double levelUpHeroTimes		= 0;
		public double openChest				= 0;
		public double getFairyPresent		= 0;
		public double useJumpAttack			= 0;
		public double getCriticalHit		= 0;
		public double firstPlayTime			= 0;	// game started?
		
		public bool appRated				= false;
		public bool facebookLiked			= false;
		public bool twitterFollowed			= false;
		public bool noAdmob					= false;
		/* ------------------------------- */
		
		public double playingDuration	= 0;
		
		// passive value
		public double currentTotalHeroLevel	= 0;
		public double currentTapChance 		= 0;
		public double currentDPSMultiplier;
		public double currentCriticalHitMultiplier;
		public double currentTotalGoldMultiplier;
		public double lastPrestigeTime		= 0;
		
		
		public static byte[] ToBytes ( SaveData data )
		{
			BinaryFormatter bformatter = new BinaryFormatter();
			using( MemoryStream stream = new MemoryStream() )
			{
				bformatter.Serialize( stream, data );
				// ToArray copies the whole buffer regardless of the stream position, so no rewind
				// is needed here.
				return stream.ToArray();
			}
		}			
		
		public static SaveData FromBytes ( byte[] data )
		{
			// Null or empty input returns null without touching the formatter, so callers must
			// treat null as "no save" in every failure case.
			if ( data == null || data.Length == 0 )
			{
				Debug.LogWarning( "Serialization of zero sized data array!" );
				return null;
			}
			
			using( MemoryStream stream = new MemoryStream() )
			{
				try
				{
					BinaryFormatter bformatter = new BinaryFormatter();
					// The binder must be set before Deserialize so that no object is constructed
					// from a type outside the allow-list.
					bformatter.Binder = new SaveDataBinder();
					stream.Write( data, 0, data.Length );
					// Writing leaves the position at the end; without rewinding, Deserialize would
					// read nothing and fail.
					stream.Seek( 0, SeekOrigin.Begin );
					return (SaveData)bformatter.Deserialize( stream );
				}
				catch ( Exception ex )
				{
					// A corrupt or rejected stream is logged and reported as null rather than
					// thrown, the same as empty input.
					Debug.LogError( "Error when reading stream: " + ex.Message );
				}
			}
			
			return null;
		}
		
		// Only the types a save can contain may be read back.
		private sealed class SaveDataBinder : SerializationBinder
		{
			/// <summary>
			/// Lists every runtime type a SaveData graph serializes: the class itself, its List and
			/// Dictionary fields, their backing arrays and entries, DateTime, and the default int
			/// comparer the Dictionary stores. Adding a field of a new type needs its type here
			/// too, or existing saves containing it stop loading.
			/// </summary>
			private static readonly HashSet<Type> allowedTypes = new HashSet<Type>
			{
				typeof( SaveData ),
				typeof( List<int> ),
				typeof( List<bool> ),
				typeof( int[] ),
				typeof( bool[] ),
				typeof( Dictionary<int, DateTime> ),
				typeof( KeyValuePair<int, DateTime> ),
				typeof( KeyValuePair<int, DateTime>[] ),
				typeof( DateTime ),
				EqualityComparer<int>.Default.GetType()
			};
			
			/// <summary>
			/// Resolves each type name in the stream against the allow-list; any type outside it
			/// aborts deserialization with a SerializationException, which FromBytes catches and
			/// turns into a null result.
			/// </summary>
			public override Type BindToType ( string assemblyName, string typeName )
			{
				Type type = Type.GetType( typeName + ", " + assemblyName );
				if ( type == null || !allowedTypes.Contains( type ) )
				{
					throw new SerializationException( "Unexpected type in save data: " + typeName );
				}
				return type;
			}
		}
	}
}
