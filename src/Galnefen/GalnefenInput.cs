namespace Galnefen {
    /// <summary>
    /// Counts the requests to disable input; input is disabled while any of them is open.
    /// </summary>
    public class GalnefenInput : SingletonManager<GalnefenInput> {
        private int disableRequests;

        public bool isDisabled => disableRequests > 0;

        public void AddDisableRequest() {
            disableRequests++;
        }

        public void RemoveDisableRequest() {
            disableRequests--;
        }
    }
}
