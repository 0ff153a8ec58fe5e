//A screen that places its elements against the edges of the screen
public interface IGUIAlign
{
	void AlignElements();
}
