// Stand-in for the Unity engine's object model (not the engine): GameObject, its components and
// the MonoBehaviour base, with only the members the project calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }

		public override string ToString() {
			return string.Format("{0} ({1})", name, GetType().FullName);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : class {
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component {
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour {
	}

	public sealed class GameObject : Object {
		private readonly List<Component> components = new List<Component>();

		public Transform transform { get; private set; }

		/// <summary>
		/// The transform is a RectTransform when one is asked for; the other types are added as
		/// components.
		/// </summary>
		public GameObject(string name, params Type[] components) {
			this.name = name;
			transform = (Transform)Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
			foreach (Type type in components) {
				if (type != typeof(RectTransform) && type != typeof(Transform)) {
					Attach((Component)Activator.CreateInstance(type));
				}
			}
		}

		public T AddComponent<T>() where T : Component, new() {
			return (T)Attach(new T());
		}

		public T GetComponent<T>() where T : class {
			foreach (Component component in components) {
				if (component is T found) {
					return found;
				}
			}
			return null;
		}

		// As the engine does, the new component's Awake, public or not, runs at once.
		private Component Attach(Component component) {
			component.gameObject = this;
			components.Add(component);
			MethodInfo awake = component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			awake?.Invoke(component, null);
			return component;
		}
	}
}
