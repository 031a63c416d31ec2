using UnityEngine;

/// <summary>
/// Each button is one shop cell. Secondary buttons read their state from prefs; primary buttons get
/// theirs from SetState.
/// </summary>
public class ShopButton : MonoBehaviour {
	
	public const int	STATE_VOID		= 0;	// not available yet
	public const int	STATE_STAGED	= 1;	// the next one to buy
	public const int	STATE_CHECKED	= 2;	// bought
	public const int	STATE_LOCKED	= 3;	// secondary that can be unlocked
	public const int	STATE_UNLOCKED	= 4;	// secondary unlocked, can be equipped
	public const int	STATE_SPECIAL	= 5;	// secondary equipped
	
	// cell on the shop grid (x 0-5, y 0-6)
	public int			gridX;
	public int			gridY;
	
	public int			cost;
	public string		label;
	public string		description;
	
	// Secondary buttons: unlockKey is the secondary (miningbeam, missile, arcchain, cannon, serpentine, satellites).
	// With no valueKey the button unlocks and equips it; with a valueKey ("<secondary>_upgrade") it upgrades it.
	// Primary buttons have no unlockKey; Shop sets their state.
	public string		unlockKey;
	public string		valueKey;
	
	private int			state	= STATE_VOID;
	private bool		stateSet;
	
	/// <summary>
	/// Shop may already have called SetState before Start runs, and refreshing from prefs here
	/// would overwrite that choice.
	/// </summary>
	void Start() {
		if( !stateSet ) {
			UpdateButton();
		}
	}
	
	/// <summary>
	/// The state is worked out on demand when it is asked for before Start has run.
	/// </summary>
	public int GetState() {
		if( !stateSet ) {
			UpdateButton();
		}
		return state;
	}
	
	public void SetState(int s) {
		state = s;
		stateSet = true;
		UpdateLook();
	}
	
	public Vector2 GetGridPosition() {
		return new Vector2(gridX, gridY);
	}
	
	public string GetCost() {
		int	s = GetState();
		if( s == STATE_UNLOCKED ) {
			return "UNLOCKED";
		}
		if( s == STATE_SPECIAL ) {
			return "EQUIPPED";
		}
		return cost.ToString();
	}
	
	// Refresh the state of a secondary's button from the prefs that Shop writes
	public void UpdateButton() {
		if( !string.IsNullOrEmpty(unlockKey) ) {
			bool	unlocked = PlayerPrefs.GetInt("unlock_" + unlockKey, 0) == 1;
			if( string.IsNullOrEmpty(valueKey) ) {
				if( !unlocked ) {
					state = STATE_LOCKED;
				}
				else if( PlayerPrefs.GetString("current_secondary", "none") == unlockKey ) {
					state = STATE_SPECIAL;
				}
				else {
					state = STATE_UNLOCKED;
				}
			}
			else {
				// An upgrade stays hidden until its secondary is unlocked. Any positive "current_"
				// value counts as bought.
				if( !unlocked ) {
					state = STATE_VOID;
				}
				else if( PlayerPrefs.GetInt("current_" + valueKey, 0) > 0 ) {
					state = STATE_CHECKED;
				}
				else {
					state = STATE_STAGED;
				}
			}
			// Only secondary buttons mark themselves as set here. A primary button keeps
			// STATE_VOID and re-reads on every GetState until Shop calls SetState.
			stateSet = true;
		}
		UpdateLook();
	}
	
	void UpdateLook() {
		Renderer	r = GetComponent<Renderer>();
		if( r == null ) {
			return;
		}
		// STAGED, CHECKED and UNLOCKED all fall through to white.
		Color	col = Color.white;
		if( state == STATE_VOID ) {
			col = new Color(0.33f, 0.33f, 0.33f, 1f);
		}
		else if( state == STATE_LOCKED ) {
			col = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		else if( state == STATE_SPECIAL ) {
			col = Color.yellow;
		}
		r.material.color = col;
	}
}
