//Is told which object of its scroll list is current
public interface IScrollListDispatcher
{
	void CurrentIndex(int index);
}
