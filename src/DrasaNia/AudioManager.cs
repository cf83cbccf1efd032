/*
 * AudioManager has no members; the Main scene still adds one under Managers.
 */
namespace DrasaNia
{
	public class AudioManager : GameBehaviour
	{
	}
}
