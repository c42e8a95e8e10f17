#!/bin/sh
# The sample game: prints the arguments that the launcher started it with.
echo "Game started with arguments: $*"
