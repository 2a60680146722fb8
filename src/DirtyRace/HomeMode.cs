using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Place to leave the car and sleep
	/// - create dialogs
	/// - sleep
	/// - park position
	/// </summary>
	public class HomeMode : Game
	{
		/// <summary>
		/// Identifier, must be same as Home    
		/// </summary>
		public string homeID;

		/// <summary>
		/// Filled in code or editor and hidden from the inspector; only entries whose id equals
		/// homeID are entered.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		public List<Home> homes = new List<Home>();

		/// <summary>
		/// Start game, called from GameController
		/// </summary>
		public override void StartGame()
		{
			base.StartGame();
			GM.Instance.DialogClear();
			// Every home with a matching id is entered, so duplicate ids would register handlers
			// more than once.
			foreach ( Home home in homes )
			{
				if ( home.id == homeID )
				{
					home.Enter( player, gameCtrl );
				}
			}
		}

		/// <summary>
		/// Stop game, called from GameController
		/// </summary>
		public override void ExitGame()
		{
			base.ExitGame();
			foreach ( Home home in homes )
			{
				if ( home.id == homeID )
				{
					home.Exit();
				}
			}
		}
	}
}
