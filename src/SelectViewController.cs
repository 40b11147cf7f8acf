namespace ColoringLuna
{
    /// <summary>
    /// The select view's game list (on UICanvas).
    /// </summary>
    public class SelectViewController : ViewController
    {
        private void Start()
        {
            StartScene("SelectView");
        }
    }
}
