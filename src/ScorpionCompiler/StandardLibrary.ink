// Parsed ahead of every project's script: the names that the compiler itself writes into
// conditions (a choice without a condition is "true").
CONST true = -1
CONST false = 0
