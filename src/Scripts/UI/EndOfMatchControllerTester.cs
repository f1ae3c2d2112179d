/*
 * Component that holds an end-of-match menu setup and a controller reference as serialized fields,
 * with no behavior of its own.
 */
using UnityEngine;
using RALRENOR.UI.Controllers;
using UnityEngine.UI;
using Unity.Collections;

namespace RALRENOR.UI
{
    public class EndOfMatchControllerTester : MonoBehaviour
    {
        public EndOfMatchController.MenuSetup Setup;
        public EndOfMatchController Controller;
    }
}
