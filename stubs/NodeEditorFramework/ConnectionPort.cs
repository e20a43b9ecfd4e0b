// Replacement for Seneral's Node Editor Framework (outside code that can't be had here): connection
// ports. An input accepts an output whose value type it is assignable from; a single input's new
// connection replaces the old one; Multi allows many.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NodeEditorFramework
{
    public enum Direction
    {
        None,
        In,
        Out,
    }

    public enum ConnectionCount
    {
        Single,
        Multi,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ValueConnectionKnobAttribute : Attribute
    {
        public string Name;
        public Direction Direction;
        public Type ValueType;
        public ConnectionCount MaxConnectionCount = ConnectionCount.Single;

        public ValueConnectionKnobAttribute(string name, Direction direction, Type valueType)
        {
            Name = name;
            Direction = direction;
            ValueType = valueType;
        }
    }

    public class ConnectionPort : ScriptableObject
    {
        public Node body;
        public Direction direction;
        public ConnectionCount maxConnectionCount;
        public Type valueType = typeof(object);
        public List<ConnectionPort> connections = new List<ConnectionPort>();

        internal void Setup(Node node, ValueConnectionKnobAttribute attribute)
        {
            body = node;
            name = attribute.Name;
            direction = attribute.Direction;
            valueType = attribute.ValueType;
            maxConnectionCount = attribute.MaxConnectionCount;
        }

        public bool connected() => connections.Count > 0;

        public bool CanApplyConnection(ConnectionPort port)
        {
            if (!port || port.body == body || port.direction == direction || connections.Contains(port))
                return false;
            var input = direction == Direction.In ? this : port;
            var output = direction == Direction.In ? port : this;
            return input.valueType.IsAssignableFrom(output.valueType);
        }

        public bool TryApplyConnection(ConnectionPort port, bool silent = false)
        {
            if (!CanApplyConnection(port))
                return false;
            ApplyConnection(port, silent);
            return true;
        }

        public void ApplyConnection(ConnectionPort port, bool silent = false)
        {
            if (!CanApplyConnection(port))
                return;
            var input = direction == Direction.In ? this : port;
            if (input.maxConnectionCount == ConnectionCount.Single)
                input.ClearConnections(silent);
            connections.Add(port);
            port.connections.Add(this);
            if (!silent)
                NodeEditorCallbacks.OnAddConnection?.Invoke(this, port);
        }

        public void RemoveConnection(ConnectionPort port, bool silent = false)
        {
            connections.Remove(port);
            port.connections.Remove(this);
            if (!silent)
                NodeEditorCallbacks.OnRemoveConnection?.Invoke(this, port);
        }

        public void ClearConnections(bool silent = true)
        {
            foreach (var port in connections.ToArray())
                RemoveConnection(port, silent);
        }
    }

    public class ValueConnectionKnob : ConnectionPort
    {
        private object m_Value;

        /// <summary>A fresh list of the knobs connected to this one.</summary>
        public new List<ValueConnectionKnob> connections => base.connections.OfType<ValueConnectionKnob>().ToList();

        public void SetValue(object value) => m_Value = value;
        public void SetValue<T>(T value) => m_Value = value;

        /// <summary>This knob's value (an input's is its connection's), or default when it isn't a T.</summary>
        public T GetValue<T>()
        {
            object value = direction == Direction.In && base.connections.Count > 0
                ? ((ValueConnectionKnob)base.connections[0]).m_Value : m_Value;
            return value is T t ? t : default;
        }
    }
}
