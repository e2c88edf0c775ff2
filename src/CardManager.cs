/*
 * Shows a five-by-five word card for up to 25 rounds and marks cells as typed words match them.
 * SetRoundWords stores a round's word list and flags that round; Update then calls PopulateCard to
 * copy the 25 words into the card's Text children, and the flag is cleared only once that list is
 * present. BlockCardNumber looks each typed word up in the list of currentRound, starts the cell's
 * flashing animation, records the cell in daubArray and passes its row and column to WinManager.
 * IncrementRoundNumber moves to the next round and clears all marks and animations, but it does
 * not refill the card, which waits for the next SetRoundWords call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardManager : MonoBehaviour {

	/// <summary>
	/// Filled in Start from the card's children. Index i is the i-th cell, counted row by row, and
	/// at least 25 entries are needed because PopulateCard writes indices 0 to 24.
	/// </summary>
	Text[] cardTextFields;
	/// <summary>
	/// Read the same way as the text fields, so a cell's Text, its Animator and its daubArray entry
	/// share one index. At least 25 are needed for the reset loop in IncrementRoundNumber.
	/// </summary>
	Animator[] cardAnimators;

	/// <summary>
	/// One list per round, 1 to 25, each set by SetRoundWords and null until then. Each list is
	/// read at indices 0 to 24, so it needs at least 25 words. Its entries are compared as stored
	/// against lower-cased typed words.
	/// </summary>
	List<string> round1Words;
	List<string> round2Words;
	List<string> round3Words;
	List<string> round4Words;
	List<string> round5Words;
	List<string> round6Words;
	List<string> round7Words;
	List<string> round8Words;
	List<string> round9Words;
	List<string> round10Words;
	List<string> round11Words;
	List<string> round12Words;
	List<string> round13Words;
	List<string> round14Words;
	List<string> round15Words;
	List<string> round16Words;
	List<string> round17Words;
	List<string> round18Words;
	List<string> round19Words;
	List<string> round20Words;
	List<string> round21Words;
	List<string> round22Words;
	List<string> round23Words;
	List<string> round24Words;
	List<string> round25Words;

	FirebaseManager firebaseManager;
	WinManager winManager;

	/// <summary>
	/// One flag per cell for the current round. A word typed again, or found again later in the
	/// same round, is therefore daubed and reported only once. The array is replaced by a fresh
	/// all-false one on each new round.
	/// </summary>
	bool[] daubArray = new bool[25];

	/// <summary>
	/// Selects which round's list BlockCardNumber matches against. It starts at 1 and only rises
	/// through IncrementRoundNumber. It is separate from the round shown on the card, so callers
	/// keep the two in step. Past 25 it falls to the default case and no words match.
	/// </summary>
	int currentRound = 1;

	/// <summary>
	/// Round waiting to be drawn, or -1 when none. SetRoundWords sets it, and PopulateCard clears
	/// it only when that round's list is non-null. A round outside 1 to 25 is never cleared, so
	/// Update calls PopulateCard for it every frame.
	/// </summary>
	int cardToPopulate = -1;

	/// <summary>
	/// Parent object of the cell components; it must be assigned in the Inspector before Start
	/// runs.
	/// </summary>
	[SerializeField]
	GameObject card;
	// Use this for initialization
	void Start () {
		// Both lookups take the first active object of that type in the loaded scenes.
		firebaseManager = FindObjectOfType<FirebaseManager>();
		// A missing manager is only logged; Start carries on, and BlockCardNumber later needs
		// winManager to be set.
		if(!firebaseManager) {
			Debug.LogError(this.gameObject + " couldn't find FirebaseManager");
		}

		winManager = FindObjectOfType<WinManager>();
		if(!winManager)
		{
			Debug.LogError(this.gameObject + " couldn't find WinManager");
		}

		// Searches the card object and all its descendants. The result order decides which cell
		// each index names, so reordering cells in the hierarchy changes which word lands where.
		cardTextFields = card.GetComponentsInChildren<Text>();
		cardAnimators = card.GetComponentsInChildren<Animator>();
	}

	// Update is called once per frame
	void Update () {
		// The card is filled here, on the main thread, once SetRoundWords has named a round.
		if(cardToPopulate == -1) {
			return;
		}

		// PopulateCard clears cardToPopulate on success. While the round's list is still null the
		// flag stays set, and this call retries on every frame.
		PopulateCard(cardToPopulate);
	}

	//This function will take the appropriate set of words from the round (passed in as roundNumber)
	//and populate the card text fields with those words.
	public void PopulateCard(int roundNumber)
	{
		// Each case follows one pattern. If the round's list is present, it clears the pending
		// flag and copies words 0 to 24 into the text fields; otherwise it leaves the flag set. A
		// roundNumber outside 1 to 25 matches no case and changes nothing. Called directly, this
		// method needs Start to have filled cardTextFields first.
		switch(roundNumber)
		{
			case 1:
				if(round1Words != null) {
					cardToPopulate = -1;
				// Cell i gets word i. For example, word 7 goes to row 1, column 2 of the card, the
				// same mapping BlockCardNumber uses.
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round1Words[i];
				}
				}
				break;
			case 2:
				if(round2Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round2Words[i];
				}
				}
				break;
			case 3:
				if(round3Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round3Words[i];
				}
				}
				break;
			case 4:
				if(round4Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round4Words[i];
				}
				}
				break; 
			case 5:
				if(round5Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round5Words[i];
				}
				}
				break; 
			case 6:
				if(round6Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round6Words[i];
				}
				}
				break;
			case 7:
				if(round7Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round7Words[i];
				}
				}
				break;
			case 8:
				if(round8Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round8Words[i];
				}
				}
				break;
			case 9:
				if(round9Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round9Words[i];
				}
				}
				break;
			case 10:
				if(round10Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round10Words[i];
				}
				}
				break;
			case 11:
				if(round11Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round11Words[i];
				}
				}
				break;
			case 12:
				if(round12Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round12Words[i];
				}
				}
				break;
			case 13:
				if(round13Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round13Words[i];
				}
				}
				break;
			case 14:
				if(round14Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round14Words[i];
				}
				}
				break;
			case 15:
				if(round15Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round15Words[i];
				}
				}
				break;
			case 16:
				if(round16Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round16Words[i];
				}
				}
				break;
			case 17:
				if(round17Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round17Words[i];
				}
				}
				break;
			case 18:
				if(round18Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round18Words[i];
				}
				}
				break;
			case 19:
				if(round19Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round19Words[i];
				}
				}
				break;
			case 20:
				if(round20Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round20Words[i];
				}
				}
				break;
			case 21:
				if(round21Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round21Words[i];
				}
				}
				break;
			case 22:
				if(round22Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round22Words[i];
				}
				}
				break;
			case 23:
				if(round23Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round23Words[i];
				}
				}
				break;
			case 24:
				if(round24Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round24Words[i];
				}
				}
				break;
			case 25:
				if(round25Words != null) {
					cardToPopulate = -1;
				for(int i=0; i<25; i++)
				{
					cardTextFields[i].text = round25Words[i];
				}
				}
				break;
		}
	}

	/// <summary>
	/// Stores the caller's list reference for roundNumber, not a copy, so later edits to that list
	/// show on the next fill and in word matching. Storing a null list, or using a round outside 1
	/// to 25, still flags the round for Update, which then keeps retrying. Setting a round does not
	/// change currentRound.
	/// </summary>
	public void SetRoundWords(List<string> wordsList, int roundNumber)
	{
		// Each case stores the list in its own field; an unmatched roundNumber stores nothing.
		switch(roundNumber)
		{
			case 1:
				round1Words = wordsList;
				break;
			case 2:
				round2Words = wordsList;
				break;
			case 3:
				round3Words = wordsList;
				break;
			case 4:
				round4Words = wordsList;
				break;
			case 5:
				round5Words = wordsList;
				break;
			case 6:
				round6Words = wordsList;
				break;
			case 7:
				round7Words = wordsList;
				break;
			case 8:
				round8Words = wordsList;
				break;
			case 9:
				round9Words = wordsList;
				break;
			case 10:
				round10Words = wordsList;
				break;
			case 11:
				round11Words = wordsList;
				break;
			case 12:
				round12Words = wordsList;
				break;
			case 13:
				round13Words = wordsList;
				break;
			case 14:
				round14Words = wordsList;
				break;
			case 15:
				round15Words = wordsList;
				break;
			case 16:
				round16Words = wordsList;
				break;
			case 17:
				round17Words = wordsList;
				break;
			case 18:
				round18Words = wordsList;
				break;
			case 19:
				round19Words = wordsList;
				break;
			case 20:
				round20Words = wordsList;
				break;
			case 21:
				round21Words = wordsList;
				break;
			case 22:
				round22Words = wordsList;
				break;
			case 23:
				round23Words = wordsList;
				break;
			case 24:
				round24Words = wordsList;
				break;
			case 25:
				round25Words = wordsList;
				break;
		}

		// Update fills the card with these words on its next frame.
		cardToPopulate = roundNumber;
	}

	/// <summary>
	/// Matches words against the currentRound list only, which must already be set. Each typed word
	/// is lower-cased before an exact IndexOf lookup, so the stored words must be lower-case to
	/// ever match. Every case repeats the same steps with its own list, and an empty array does
	/// nothing.
	/// </summary>
	public void BlockCardNumber(String[] typedWords)
	{
		switch(currentRound)
		{
			case 1:
				for(int i=0; i<typedWords.Length; i++)
				{
					// IndexOf gives the first match, so if a word is listed twice, only its first
					// cell can be daubed by it.
					int position = round1Words.IndexOf(typedWords[i].ToLower());
					// The daub check keeps a cell from being reported twice when the same word
					// arrives in several calls or twice in one array.
					if(position >= 0 && !daubArray[position])
					{
						// Cells run row by row. Position 13 gives xPos 13/5 = 2 and yPos 13%5 = 3,
						// the fourth cell of the third row.
						int xPos = position/5;
						int yPos = position%5;
						// The animation flag is the only visual mark of a daub here. It stays on
						// until IncrementRoundNumber clears it.
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						// WinManager is told once per newly daubed cell, after the flag is set.
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 2:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round2Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 3:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round3Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 4:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round4Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 5:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round5Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 6:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round6Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 7:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round7Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 8:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round8Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break; 
			case 9:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round9Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break; 
			case 10:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round10Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 11:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round11Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 12:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round12Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 13:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round13Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 14:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round14Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 15:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round15Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 16:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round16Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 17:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round17Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 18:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round18Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 19:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round19Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 20:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round20Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 21:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round21Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 22:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round22Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 23:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round23Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 24:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round24Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			case 25:
				for(int i=0; i<typedWords.Length; i++)
				{
					int position = round25Words.IndexOf(typedWords[i].ToLower());
					if(position >= 0 && !daubArray[position])
					{
						int xPos = position/5;
						int yPos = position%5;
						cardAnimators[position].SetBool("isFlashing",true);
						daubArray[position] = true;
						winManager.addDaubToWin(xPos,yPos);
					}
				}
				break;
			// A currentRound above 25 ends here, so no word is matched.
			default:
				break;
		}
	}

	/// <summary>
	/// Moves matching to the next round and wipes this round's marks. The card text stays as it is
	/// until SetRoundWords and Update fill in the new round.
	/// </summary>
	public void IncrementRoundNumber()
	{
		currentRound++;
		// A new array rather than the old one, so every cell can be daubed again in the new round.
		daubArray = new bool[25];

		for(int i=0; i<25; i++)
		{
			// Turns off every cell's flashing to match the emptied daubArray.
			cardAnimators[i].SetBool("isFlashing",false);
		}
	}
}
