/*
 * Holds either a success value or an error value, and `Ok` says which. Callers check `Ok` first,
 * because each subclass throws an `Exception` from the accessor that does not match its case.
 */
using System;

/// <summary>
/// Values are built by constructing a nested subclass directly, e.g. `new Result&lt;int,
/// string&gt;.Success(5)` or `new Result&lt;int, string&gt;.Error("bad")`.
/// </summary>
public abstract class Result<TRes, TErr> {
    public abstract bool Ok();

    public abstract TRes Get();

    public abstract TErr GetError();

    public class Success : Result<TRes, TErr> {
        // result is immutable
        private TRes _result;

        public Success(TRes result) {
            _result = result;
        }

        public override bool Ok() {
            return true;
        }

        public override TRes Get() {
            return _result;
        }

        public override TErr GetError() {
            throw new Exception("Not an error result!");
        }
    }

    public class Error : Result<TRes, TErr> {
        // error is immutable
        private TErr _error;

        public Error(TErr error) {
            _error = error;
        }

        public override bool Ok() {
            return false;
        }

        public override TRes Get() {
            throw new Exception("Not a success result!");
        }

        public override TErr GetError() {
            return _error;
        }
    }
}
