/*
 * Gives ten dance songs the same values as their audio phrases, so a cast turns a song into its
 * phrase and back with no lookup table.
 */
namespace CuriousToyCore;

// The dance-routine songs: each is its phrase, so (BLEToyAudioPhrase)song plays it.
public enum BLEToyAudioPhraseSong
{
	TaleAsOldAsTimeA = (int)BLEToyAudioPhrase.eP279,
	BeOurGuestA = (int)BLEToyAudioPhrase.eP280,
	TaleAsOldAsTimeB = (int)BLEToyAudioPhrase.eP281,
	BeOurGuestB = (int)BLEToyAudioPhrase.eP282,
	SomethingThereA = (int)BLEToyAudioPhrase.eP283,
	SomethingThereB = (int)BLEToyAudioPhrase.eP284,
	OriginalSong1 = (int)BLEToyAudioPhrase.eP285,
	OriginalSong2 = (int)BLEToyAudioPhrase.eP286,
	OriginalSong6 = (int)BLEToyAudioPhrase.eP287,
	OriginalSong7 = (int)BLEToyAudioPhrase.eP288
}
