/*
 * Spawns and tracks element orbs on two rows of holders, one for the player and one for the enemy,
 * and drives each holder's glow and particle feedback. Each side keeps an ArrayList whose slot i
 * mirrors holder i, and the init methods pad it with nulls first so that spawning can assign by
 * index. When an orb is consumed its slot is cleared, and once at most one orb is left on that
 * side, that orb is destroyed and every slot is refilled. Pick-up and return callbacks only
 * recolour the holder, and EndGameCloseDown sets a flag that makes later SpawnPlayerElement and
 * SpawnEnemyElement calls do nothing. A separate tutorial path hides holders, spawns fixed orbs
 * and feeds the enemy a scripted element sequence.
 */
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using DG.Tweening;
using UnityEngine;

public class ElementSpawner : MonoBehaviour {

	/// <summary>
	/// Each holder needs a ParticleSystem as child 0 and a MeshRenderer as child 1, because the
	/// spawn and highlight code reads both by those indices.
	/// </summary>
	public Transform[] PlayerHolders;
	public Transform[] EnemyHolders;
	/// <summary>
	/// Prefabs are chosen from this array by index. Those spawned through SpawnPlayerElement or
	/// SpawnEnemyElement must carry a BallBehaviour, and the tutorial player orbs always use index
	/// 0.
	/// </summary>
	public GameObject[] Elements;

	/// <summary>
	/// Slot i holds the orb on holder i, or null. The lists start empty, so an index can only be
	/// assigned after the init code has added that slot.
	/// </summary>
	ArrayList _currentPlayerElements;
	ArrayList _currentEnemyElements;

	/// <summary>
	/// EndGameCloseDown sets this, and from then on SpawnPlayerElement and SpawnEnemyElement return
	/// without spawning.
	/// </summary>
	bool GameEnded;

	/// <summary>
	/// Counts enemy spawns in tutorial mode. SpawnEnemyElement reads it to pick the element and
	/// then increments it.
	/// </summary>
	public int SpawnModeForTutorial = 0;


	/// <summary>
	/// Adding the null slot before each spawn raises Count, so the indexed assignment inside the
	/// spawn call has a slot to write. Every call appends one more slot per holder, and Start must
	/// have run first or the lists are still null.
	/// </summary>
	public void SpawnOrbs() {
		//Init the element lists for nullchecks
		for (int i = 0; i < PlayerHolders.Length; i++) {
			_currentPlayerElements.Add(null);
			SpawnPlayerElement(i);
		}

		for (int i = 0; i < EnemyHolders.Length; i++) {
			_currentEnemyElements.Add(null);
			SpawnEnemyElement(i);
		}
	}

	//Called at the start of the game
	void Start () {
		_currentPlayerElements = new ArrayList(PlayerHolders.Length);
		_currentEnemyElements = new ArrayList(PlayerHolders.Length);
	}

	void Update () {

	}

	public void InitBlueSpawn() {
		//Init the _currentPlayerElements List for nullchecks
		for (int i = 0; i < PlayerHolders.Length; i++) {
			_currentPlayerElements.Add(null);
			SpawnPlayerElement(i);
		}
	}
	public void InitRedSpawn() {
		for (int i = 0; i < EnemyHolders.Length; i++) {
			_currentEnemyElements.Add(null);
			SpawnEnemyElement(i);
		}
	}

	/// <summary>
	/// Returns a new list holding only the non-null slots. Callers get the enemy orbs without their
	/// slot positions and can change that list without touching the spawner's own lists.
	/// </summary>
	public ArrayList GetEnemyElements() {
		ArrayList copyList = new ArrayList();
		foreach (var item in _currentEnemyElements) {
			if (item != null) {
				copyList.Add(item);
			}
		}
		return copyList;
	}

	/// <summary>
	/// An orb that is not in the player list is ignored. Example with five slots: consuming three
	/// orbs leaves two, so the method returns early; consuming a fourth leaves one, which is
	/// destroyed, and all five slots are refilled.
	/// </summary>
	public void PlayerOrbConsumed(GameObject orb) {
		//Check if it exists
		int index = _currentPlayerElements.IndexOf(orb);
		if (index < _currentPlayerElements.Count && index != -1) {
			//Set it to null
			_currentPlayerElements[index] = null;

			//Check if every other spot is null
			int orbsLeft = 0;
			GameObject lastSpot = null;

			foreach (GameObject item in _currentPlayerElements) {
				if (item != null) {
					lastSpot = item;
					orbsLeft++;
				}
			}

			//return if more than one other are not null
			if (orbsLeft > 1) {
				return;
			}

			//destroy the last element
			Destroy(lastSpot);
			//Spawn new Elements at every position
			for (int i = 0; i < _currentPlayerElements.Count; i++) {
				// This overwrites every slot, including the one still pointing at the orb just
				// destroyed. After the game has ended these calls return at once, so the slots
				// keep their old values.
				SpawnPlayerElement(i);
			}
		}

	}

	/// <summary>
	/// Works like PlayerOrbConsumed, but on the enemy list and enemy holders.
	/// </summary>
	public void EnemyOrbConsumed(GameObject orb) {
		//Check if it exists
		int index = _currentEnemyElements.IndexOf(orb);
		if (index < _currentEnemyElements.Count && index != -1) {
			//Set it to null
			_currentEnemyElements[index] = null;

			//Check if every other spot is null
			int orbsLeft = 0;
			GameObject lastSpot = null;

			foreach (GameObject item in _currentEnemyElements) {
				if (item != null) {
					lastSpot = item;
					orbsLeft++;
				}
			}

			//return if more than one other are not null
			if (orbsLeft > 1) {
				return;
			}

			//destroy the last element
			Destroy(lastSpot);
			//Spawn new Elements at every position
			for (int i = 0; i < _currentEnemyElements.Count; i++) {
				SpawnEnemyElement(i);
			}
		}
	}


	/// <summary>
	/// The slot must already exist, because assigning an ArrayList index at or past Count throws.
	/// </summary>
	public void SpawnPlayerElement(int index) {
		if (GameEnded) {
			return;
		}
		
		int rndIndex = 0;

		// In tutorial mode the player always gets Elements[0].
		if (!InTutorialMode) {
			rndIndex = MyRandom.Range(0, Elements.Length);
		}
		
		// The orb is created without a parent, so the local Y tween below works in world space.
		// Over half a second the orb rises 0.5 above the holder while growing from near zero to
		// 0.5.
		GameObject orb = Instantiate(Elements[rndIndex], PlayerHolders[index].position, new Quaternion());

		orb.GetComponent<BallBehaviour>().IsBlueOrb = true;

		orb.transform.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
		_currentPlayerElements[index] = orb;

		var mat = PlayerHolders[index].GetChild(1).GetComponent<MeshRenderer>().material;
		// Killing any running colour tween first stops a grey fade from an earlier pick-up from
		// finishing after this white fade has started.
		mat.DOKill(false);
		mat.DOColor(Color.white, 0.2f);

		PlayerHolders[index].GetChild(0).GetComponent<ParticleSystem>().Play();

		orb.transform.DOLocalMoveY(orb.transform.position.y + 0.5f, 0.5f).SetEase(Ease.InOutSine);
		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);

	}

	/// <summary>
	/// The orb is looked up in the enemy list first, then in the player list, and an orb in neither
	/// changes nothing. The matching holder fades to grey, and its particles stop emitting while
	/// the existing ones play out.
	/// </summary>
	public void PickedUpElement(GameObject orb) {

		Transform holder = null;

		var index = _currentEnemyElements.IndexOf (orb);

		if (index == -1) {
			index = _currentPlayerElements.IndexOf(orb);
			if (index != -1) {
				holder = PlayerHolders[index];
			}
		} else {
			holder = EnemyHolders[index];
		}

		if (!holder) {
			return;
		}

		var mat = holder.GetChild(1).GetComponent<MeshRenderer>().material;
		mat.DOKill(false);
		mat.DOColor(Color.grey, 0.2f);

		holder.GetChild(0).GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
	}

	/// <summary>
	/// Reverses PickedUpElement for an orb that is put back: the holder fades back to white and its
	/// particles start again.
	/// </summary>
	public void ReturnedElement(GameObject orb) {
		Transform holder = null;

		var index = _currentEnemyElements.IndexOf (orb);

		if (index == -1) {
			index = _currentPlayerElements.IndexOf(orb);
			if (index != -1) {
				holder = PlayerHolders[index];
			}
		} else {
			holder = EnemyHolders[index];
		}

		if (!holder) {
			return;
		}

		var mat = holder.GetChild(1).GetComponent<MeshRenderer>().material;
		mat.DOKill(false);
		mat.DOColor(Color.white, 0.2f);

		holder.GetChild(0).GetComponent<ParticleSystem>().Play();
	}

	public void SpawnEnemyElement(int index) {
		if (GameEnded) {
			return;
		}
		
		// This random pick is the default, and tutorial mode overrides it below.
		int rndIndex = MyRandom.Range (0, Elements.Length);

		if (InTutorialMode) {
			// Counter values 0-4 give element 0, 5-9 give element 1 and 10-14 give element 2; from
			// 15 to 29 the pick is random between pairs of elements. At 30 the counter resets to 0
			// and this call gives element 0. After the increment the next call sees 1, so each
			// later lap also starts with five element 0 orbs.
			if (SpawnModeForTutorial < 5) {
				rndIndex = 0;
			} else if (SpawnModeForTutorial < 10) {
				rndIndex = 1;
			} else if (SpawnModeForTutorial < 15) {
				rndIndex = 2;
			} else if (SpawnModeForTutorial < 20) {
				rndIndex = MyRandom.Range (0, 2);
			} else if (SpawnModeForTutorial < 25) {
				rndIndex = 1 + MyRandom.Range (0, 2);
			} else if (SpawnModeForTutorial < 30) {
				rndIndex = MyRandom.Range (0, 2);
				// A pick of 0 stays element 0 and any other pick becomes element 2.
				if (rndIndex == 0) {
					rndIndex = 0;
				} else {
					rndIndex = 2;	
				}
			} else {
				SpawnModeForTutorial = 0;
				rndIndex = 0;
			}

			SpawnModeForTutorial++;
		}

		GameObject orb = Instantiate(Elements[rndIndex], EnemyHolders[index].position, new Quaternion());
		orb.GetComponent<BallBehaviour>().IsRedOrb = true;
		orb.transform.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
		_currentEnemyElements[index] = orb;

		var mat = EnemyHolders[index].GetChild(1).GetComponent<MeshRenderer>().material;
		mat.DOKill(false);
		mat.DOColor(Color.white, 0.2f);

		EnemyHolders[index].GetChild(0).GetComponent<ParticleSystem>().Play();

		orb.transform.DOLocalMoveY(orb.transform.position.y + 0.5f, 0.5f).SetEase(Ease.InOutSine);
		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);
	}

	/// <summary>
	/// Each live orb grows to 0.7 over one second, then after a one-second delay shrinks to 0.001
	/// over half a second. Its description, bounce, behaviour and collider are disabled so it can
	/// no longer be used, but the orb itself is not destroyed here.
	/// </summary>
	public void EndGameCloseDown() {
		GameEnded = true;
		for (int i = 0; i < _currentPlayerElements.Count; i++) {
			GameObject ball = (_currentPlayerElements[i] as GameObject);
			// Unity's bool conversion skips empty slots and orbs that are already destroyed.
			if(ball) {
				ball.transform.DOKill(false);
				ball.transform.DOScale(0.7f, 1f).SetEase(Ease.OutSine);
				ball.transform.DOScale(0.001f, 0.5f).SetDelay(1f).SetEase(Ease.InSine);

				ball.GetComponent<ShowOrbDescription>().enabled = false;
				ball.GetComponent<BallBounce>().enabled = false;
				ball.GetComponent<BallBehaviour>().enabled = false;
				ball.GetComponent<SphereCollider>().enabled = false;
			}
		}

		for (int i = 0; i < _currentEnemyElements.Count; i++) {
			GameObject ball = (_currentEnemyElements[i] as GameObject);
			if(ball) {
				ball.transform.DOKill(false);
				ball.transform.DOScale(0.7f, 1f).SetEase(Ease.OutSine);
				ball.transform.DOScale(0.001f, 0.5f).SetDelay(1f).SetEase(Ease.InSine);

				ball.GetComponent<ShowOrbDescription>().enabled = false;
				ball.GetComponent<BallBounce>().enabled = false;
				ball.GetComponent<BallBehaviour>().enabled = false;
				ball.GetComponent<SphereCollider>().enabled = false;
			}
		}


		// Indices 0 to 4 are used directly, so both holder arrays need at least five entries.
		for (int i = 0; i < 5; i++) {
			var mat = PlayerHolders[i].GetChild(1).GetComponent<MeshRenderer>().material;
			mat.DOKill(false);
			mat.DOColor(Color.grey, 0.2f);
			PlayerHolders[i].GetChild(0).GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);

			mat = EnemyHolders[i].GetChild(1).GetComponent<MeshRenderer>().material;
			mat.DOKill(false);
			mat.DOColor(Color.grey, 0.2f);
			EnemyHolders[i].GetChild(0).GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
		}
	}

	/// <summary>
	/// Stops all holder particles and sets each holder material directly to grey with
	/// CopyAndSetAlpha(0f), with no tween. The loop runs to PlayerHolders.Length, so EnemyHolders
	/// needs at least that many entries.
	/// </summary>
	public void DimLights() {
		for (int i = 0; i < PlayerHolders.Length; i++) {
			PlayerHolders[i].GetChild(0).GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
			EnemyHolders[i].GetChild(0).GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);

			var mat = EnemyHolders[i].GetChild(1).GetComponent<MeshRenderer>().material;
			mat.color = Color.gray.CopyAndSetAlpha(0f);

			mat = PlayerHolders[i].GetChild(1).GetComponent<MeshRenderer>().material;
			mat.color = Color.gray.CopyAndSetAlpha(0f);
		}
	}

	/// <summary>
	/// InitTutorialSpawn sets this. It makes player spawns use Elements[0] and enemy spawns follow
	/// the counter schedule.
	/// </summary>
	public bool InTutorialMode { get; set; }


	/// <summary>
	/// Destroys any spawned orbs, moves player holders 0, 1, 3 and 4 back 15 units in Z and hides
	/// them along with every enemy holder, leaving player holder 2 visible. The loop indexes both
	/// lists by the player list's Count, so the enemy list must be at least as long. The slots of
	/// the destroyed orbs keep their references.
	/// </summary>
	public void InitTutorialSpawn() {
		InTutorialMode = true;
		for (int i = 0; i < _currentPlayerElements.Count; i++) {
			
			if ((_currentPlayerElements[i] as GameObject) != null) {
				Destroy(_currentPlayerElements[i] as GameObject);
			}

			if ((_currentEnemyElements[i] as GameObject) != null) {
				Destroy(_currentEnemyElements[i] as GameObject);
			}
		}

		PlayerHolders[0].position = PlayerHolders[0].transform.position.ChangeZ(PlayerHolders[0].position.z - 15f);
		PlayerHolders[1].position = PlayerHolders[1].transform.position.ChangeZ(PlayerHolders[1].position.z - 15f);
		PlayerHolders[3].position = PlayerHolders[3].transform.position.ChangeZ(PlayerHolders[3].position.z - 15f);
		PlayerHolders[4].position = PlayerHolders[4].transform.position.ChangeZ(PlayerHolders[4].position.z - 15f);

		PlayerHolders[0].gameObject.SetActive(false);
		PlayerHolders[1].gameObject.SetActive(false);
		PlayerHolders[3].gameObject.SetActive(false);
		PlayerHolders[4].gameObject.SetActive(false);

		EnemyHolders[0].gameObject.SetActive(false);
		EnemyHolders[1].gameObject.SetActive(false);
		EnemyHolders[2].gameObject.SetActive(false);
		EnemyHolders[3].gameObject.SetActive(false);
		EnemyHolders[4].gameObject.SetActive(false);
	}

	/// <summary>
	/// Pads both lists with one null slot per player holder, then spawns Elements[0] on holder 2
	/// without setting a side flag and returns it. The orb rises 1 unit over one second and then
	/// sinks 0.5, ending half a unit above the holder.
	/// </summary>
	public GameObject TutorialCreateOneFire() {
		for (int i = 0; i < PlayerHolders.Length; i++) {
			_currentPlayerElements.Add(null);
			_currentEnemyElements.Add(null);
		}

		GameObject orb = Instantiate(Elements[0], PlayerHolders[2].position, new Quaternion());

		orb.transform.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
		_currentPlayerElements[2] = orb;

		orb.transform.DOLocalMoveY(orb.transform.position.y + 1f, 1f).SetEase(Ease.InOutSine).OnComplete( () => {
			orb.transform.DOLocalMoveY(orb.transform.position.y - 0.5f, 1f).SetEase(Ease.InOutSine);
		});

		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);
		return orb;
	}

	/// <summary>
	/// The four hidden player holders return to the Z position they had before InitTutorialSpawn,
	/// over 0.8 seconds. Side orbs spawn 1.2 seconds later, once the slide has finished. Invoke
	/// looks up the method by its name string, so renaming TutorialSpawnSideOrbs breaks this call.
	/// </summary>
	public void MoveInTutorialOrbs() {
		PlayerHolders[0].gameObject.SetActive(true);
		PlayerHolders[1].gameObject.SetActive(true);
		PlayerHolders[3].gameObject.SetActive(true);
		PlayerHolders[4].gameObject.SetActive(true);

		PlayerHolders[0].DOMoveZ(15f, 0.8f).SetRelative(true);
		PlayerHolders[1].DOMoveZ(15f, 0.8f).SetRelative(true);
		PlayerHolders[3].DOMoveZ(15f, 0.8f).SetRelative(true);
		PlayerHolders[4].DOMoveZ(15f, 0.8f).SetRelative(true);

		Invoke("TutorialSpawnSideOrbs", 1.2f);
	}

	/// <summary>
	/// Fills player slots 1, 3, 0 and 4 with Elements[0] orbs at the holders' current positions.
	/// These slots must already exist, as created by TutorialCreateOneFire.
	/// </summary>
	void TutorialSpawnSideOrbs() {
		GameObject orb = Instantiate(Elements[0], PlayerHolders[1].position, new Quaternion());

		orb.transform.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
		_currentPlayerElements[1] = orb;

		orb.transform.DOLocalMoveY(orb.transform.position.y + 0.5f, 0.5f).SetEase(Ease.InOutSine);
		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);	

		orb = Instantiate(Elements[0], PlayerHolders[3].position, new Quaternion());

		orb.transform.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
		_currentPlayerElements[3] = orb;

		orb.transform.DOLocalMoveY(orb.transform.position.y + 0.5f, 0.5f).SetEase(Ease.InOutSine);
		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);	

		orb = Instantiate(Elements[0], PlayerHolders[0].position, new Quaternion());

		orb.transform.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
		_currentPlayerElements[0] = orb;

		orb.transform.DOLocalMoveY(orb.transform.position.y + 0.5f, 0.5f).SetEase(Ease.InOutSine);
		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);	

		orb = Instantiate(Elements[0], PlayerHolders[4].position, new Quaternion());

		orb.transform.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
		_currentPlayerElements[4] = orb;

		orb.transform.DOLocalMoveY(orb.transform.position.y + 0.5f, 0.5f).SetEase(Ease.InOutSine);
		orb.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InOutSine);	
	}

	/// <summary>
	/// Shows every enemy holder and fills each one through SpawnEnemyElement, whose tutorial
	/// schedule picks the elements. The enemy slots must already exist, for example from
	/// TutorialCreateOneFire.
	/// </summary>
	public void InitTutorialEnemySpawn() {
		EnemyHolders[0].gameObject.SetActive (true);
		EnemyHolders[1].gameObject.SetActive (true);
		EnemyHolders[2].gameObject.SetActive (true);
		EnemyHolders[3].gameObject.SetActive (true);
		EnemyHolders[4].gameObject.SetActive (true);

		for (int i = 0; i < EnemyHolders.Length; i++) {	
			SpawnEnemyElement(i);
		}
	}
}
