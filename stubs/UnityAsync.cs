// Stand-in for UnityAsync: an await instruction is checked once a frame, and the awaiting code
// continues on the frame's thread once it is complete.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityAsync {
    public interface IAwaitInstruction {
        bool IsCompleted();
    }

    public static class Await {
        /// <summary>Completes once that much game time has passed.</summary>
        public static Seconds Seconds(float seconds) => new Seconds(Time.time + seconds);

        public static Until Until(Func<bool> condition) => new Until(condition);

        public static InstructionAwaiter GetAwaiter<T>(this T instruction) where T : IAwaitInstruction => new InstructionAwaiter(instruction);
    }

    public readonly struct Seconds : IAwaitInstruction {
        private readonly float endTime;

        internal Seconds(float endTime) {
            this.endTime = endTime;
        }

        public bool IsCompleted() => Time.time >= endTime;
    }

    public readonly struct Until : IAwaitInstruction {
        private readonly Func<bool> condition;

        internal Until(Func<bool> condition) {
            this.condition = condition;
        }

        public bool IsCompleted() => condition();
    }

    public readonly struct InstructionAwaiter : INotifyCompletion {
        private readonly IAwaitInstruction instruction;

        internal InstructionAwaiter(IAwaitInstruction instruction) {
            this.instruction = instruction;
        }

        public bool IsCompleted => instruction.IsCompleted();

        public void OnCompleted(Action continuation) {
            var awaited = instruction;
            PlayerLoop.AddUpdater(() => {
                if (!awaited.IsCompleted()) return false;
                continuation();
                return true;
            });
        }

        public void GetResult() {
        }
    }
}
