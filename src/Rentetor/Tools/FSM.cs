using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// The next state (none: the screen is left), with an optional condition and view.
    /// </summary>
    [Serializable]
    public class Transition
    {
        [SerializeField] StateController _next;
        [SerializeField] FsmCondition _condition;
        [SerializeField] TransitionView _view;

        internal StateController Next => _next;
        internal FsmCondition Condition => _condition;
        internal TransitionView View => _view;
    }

    /// <summary>
    /// Knows the current state and runs one transition at a time.
    /// </summary>
    public class StateMachine : MonoBehaviour
    {
        [SerializeField] Transition _start;

        StateController _current;

        bool _running;

        Action _onStateChanged;

        public StateController Current => _current;

        void Start() => TryRun(null, _start);

        public void Listen(object owner, Action callback, bool toggle) => Listeners.Toggle(ref _onStateChanged, callback, toggle);

        /// <summary>
        /// Runs only when asked from the current state, with no transition running and its
        /// condition met.
        /// </summary>
        internal bool TryRun(StateController from, Transition transition)
        {
            if (_running || from != _current || (transition.Condition && !transition.Condition.IsValid()))
            {
                return false;
            }
            StartCoroutine(Run(transition));
            return true;
        }

        IEnumerator Run(Transition transition)
        {
            _running = true;
            if (_current)
            {
                _current.Leave();
                _current = null;
                _onStateChanged?.Invoke();
            }
            if (transition.View)
            {
                yield return transition.View.Run();
            }
            _current = transition.Next;
            if (_current)
            {
                _current.Enter();
            }
            _running = false;
            _onStateChanged?.Invoke();
        }
    }

    public abstract class StateController : MonoBehaviour
    {
        [SerializeField] StateMachine _machine;
        [SerializeField] Transition _transition;

        internal StateMachine Machine => _machine;

        internal bool IsCurrent => _machine.Current == this;

        protected virtual void Prepare() { }

        /// <summary>
        /// Called with true when the state is entered, with false when it is left.
        /// </summary>
        protected virtual void AdditionalRegister(bool toggle) { }

        protected abstract void Activate();

        protected abstract void Deactivate();

        protected abstract void CleanUp();

        /// <summary>
        /// Asks for the default transition; true when it runs.
        /// </summary>
        public bool TryRequestNextState() => _machine.TryRun(this, _transition);

        internal void Enter()
        {
            Prepare();
            AdditionalRegister(true);
            Activate();
        }

        internal void Leave()
        {
            AdditionalRegister(false);
            Deactivate();
            CleanUp();
        }
    }

    /// <summary>
    /// Asks for its transition from its state.
    /// </summary>
    public class StateActivator : MonoBehaviour
    {
        [SerializeField] protected StateController _state;
        [SerializeField] Transition _transition;

        public bool RequestNextState() => _state.Machine.TryRun(_state, _transition);
    }

    /// <summary>
    /// A button that asks for its transition when pressed, only while it can be activated.
    /// </summary>
    public class LButtonStateActivator : StateActivator, IPointerClickHandler
    {
        bool _canActivate;

        Action _onStateChanged;

        Action OnStateChanged => _onStateChanged ??= () => SetCanActivate(_state.IsCurrent);

        public bool CanActivate => _canActivate;

        void OnEnable()
        {
            AdditionalRegister(true);
            OnStateChanged();
        }

        void OnDisable() => AdditionalRegister(false);

        protected virtual void AdditionalRegister(bool toggle) => _state.Machine.Listen(this, OnStateChanged, toggle);

        protected virtual void SetCanActivate(bool toggle) => _canActivate = toggle;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_canActivate && RequestNextState())
            {
                eventData.Use();
            }
        }
    }

    /// <summary>
    /// What a transition plays between two states.
    /// </summary>
    public abstract class TransitionView : MonoBehaviour
    {
        protected abstract IEnumerator GetRun();

        protected virtual void OnDestroy() { }

        internal IEnumerator Run() => GetRun();
    }

    public abstract class FsmCondition : ScriptableObject
    {
        public abstract bool IsValid();
    }

    /// <summary>
    /// The screen effect after a recruit is submitted; nothing is rendered, so it only
    /// lasts its time.
    /// </summary>
    public class FlowPostProcess : MonoBehaviour
    {
        [SerializeField] float _duration = 0.25f;

        public IEnumerator PostProcess()
        {
            for (float time = 0; time < _duration; time += Time.deltaTime)
            {
                yield return null;
            }
        }
    }
}
